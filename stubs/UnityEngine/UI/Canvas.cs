// Stand-in for UnityEngine.Canvas (Unity engine): the root of a UI tree. Nothing is drawn; keeps its
// sorting settings, scale factor and camera.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }

        public float scaleFactor { get; set; } = 1f;
    }
}
