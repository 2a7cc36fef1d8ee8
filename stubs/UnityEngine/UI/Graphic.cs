// Stand-in for UnityEngine.UI.Graphic (Unity engine): base of the drawn UI elements (Image, Text). Nothing
// is drawn here; it keeps its colour. CrossFadeAlpha fades the alpha that the renderer multiplies the
// colour by (not the colour itself) over the given time, frame by frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private float fadeFrom = 1f;
        private float fadeTo = 1f;
        private float fadeDuration;
        private float fadeElapsed;
        private bool fadeIgnoresTimeScale;

        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The nearest Canvas above (or on) this object.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>The renderer's alpha, where CrossFadeAlpha has got to.</summary>
        internal float RendererAlpha =>
            fadeElapsed >= fadeDuration ? fadeTo : Mathf.Lerp(fadeFrom, fadeTo, fadeElapsed / fadeDuration);

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            fadeFrom = RendererAlpha;
            fadeTo = alpha;
            fadeDuration = Mathf.Max(0f, duration);
            fadeElapsed = 0f;
            fadeIgnoresTimeScale = ignoreTimeScale;
        }

        private void Update()
        {
            if (fadeElapsed < fadeDuration)
                fadeElapsed += fadeIgnoresTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        }
    }
}
