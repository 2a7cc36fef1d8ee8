// Stand-in for UnityEngine.UI.Graphic (Unity engine): base of the drawn UI elements (Image, Text). Nothing
// is drawn here; it keeps its colour. CrossFadeAlpha would fade the drawn alpha (not the colour): nothing
// is drawn, so it is only taken.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The nearest Canvas above (or on) this object.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }
}
