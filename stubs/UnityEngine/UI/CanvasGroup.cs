// Stand-in for UnityEngine.CanvasGroup (Unity engine): alpha and input settings for a UI subtree; keeps
// what is set (alpha clamped to 0..1 as the engine does).
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
