/*
 * Draws a four-line crosshair that tightens and brightens as a progress value rises. The
 * constructor instantiates the prefab under the given canvas, finds its Up, Down, Left and Right
 * lines and starts disabled. Callers position it with SetAnchoredPosition and drive it with
 * SetProgress.
 */
using UnityEngine;

namespace Client.Game.HUD
{
    sealed class ShotProgressIndicator
    {
        /// <summary>
        /// The distance of each line from the centre: 40 at progress 0 and 11 at progress 1.
        /// </summary>
        const float MaxPos = 40f, MinPos = 11f;

        private readonly CanvasGroup canvasGroup;
        private readonly RectTransform rectTransform;

        private readonly RectTransform upLine, downLine, leftLine, rightLine;

        internal bool Enabled
        {
            get => canvasGroup.gameObject.activeSelf;
            set => canvasGroup.gameObject.SetActive(value);
        }

        internal ShotProgressIndicator(Canvas canvas)
        {
            var indicator = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/ShotProgressImage"), canvas.transform, false);
            canvasGroup = indicator.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            rectTransform = (RectTransform)indicator.transform;
            upLine = (RectTransform)rectTransform.Find("Up").transform;
            downLine = (RectTransform)rectTransform.Find("Down").transform;
            leftLine = (RectTransform)rectTransform.Find("Left").transform;
            rightLine = (RectTransform)rectTransform.Find("Right").transform;
            Enabled = false;
        }

        /// <summary>
        /// The Vector3 is converted to Vector2, dropping z.
        /// </summary>
        internal void SetAnchoredPosition(Vector3 pos) => rectTransform.anchoredPosition = pos;

        internal void SetProgress(float value)
        {
            // Lerp clamps value to 0..1. A value of 0.5 gives alpha 0.65 and a line distance of
            // (int)25.5 = 25, mirrored on all four sides.
            canvasGroup.alpha = Mathf.Lerp(0.3f, 1f, value);
            int linePos = (int)Mathf.Lerp(MaxPos, MinPos, value);
            upLine.localPosition = new Vector3(0f, linePos, 0f);
            downLine.localPosition = new Vector3(0f, -linePos, 0f);
            leftLine.localPosition = new Vector3(-linePos, 0f, 0f);
            rightLine.localPosition = new Vector3(linePos, 0f, 0f);
        }
    }
}
