// Stand-in for UnityEngine.UI.Image (Unity engine): a Graphic showing a Sprite. Keeps the sprite, the
// aspect and hit-test settings and the fill amount (clamped to 0..1 as the engine does).
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }

        public float alphaHitTestMinimumThreshold { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }
}
