// Stand-in for UnityEngine.SpriteRenderer (Unity engine): draws nothing here; keeps its sprite, tint colour
// (white at first) and size.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
    }
}
