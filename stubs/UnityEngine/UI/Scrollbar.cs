// Stand-in for UnityEngine.UI.Scrollbar (Unity engine): keeps its handle size (0..1).
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        private float handleSize = 0.2f;

        public float size
        {
            get { return handleSize; }
            set { handleSize = Mathf.Clamp01(value); }
        }
    }
}
