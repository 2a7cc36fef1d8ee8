// Stand-in for UnityEngine.SpriteRenderer (Unity engine): draws nothing here; keeps its tint colour (white
// at first) and size.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
    }
}
