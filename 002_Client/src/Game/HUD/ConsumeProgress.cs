/*
 * Shows a captioned progress bar for a timed action. Callers set the caption and the remaining and
 * total times. Update runs each frame, counts remainingTime down, fills the bar and hides the
 * object once the time runs out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class ConsumeProgress
    {
        private readonly GameObject gameObject;
        private readonly Transform progress;
        private readonly Text text;

        /// <summary>
        /// totalTime starts at 1 so Update never divides by zero before SetProgress is called.
        /// remainingTime starts at 0 so the bar stays hidden.
        /// </summary>
        float remainingTime;
        float totalTime = 1.0f;

        internal ConsumeProgress(HUDView hud)
        {
            var transform = Object.Instantiate(Resources.Load<Transform>("Prefabs/UI/HUD/ConsumeProgress"), hud.canvas.transform);
            gameObject = transform.gameObject;
            text = gameObject.GetComponent<Text>();
            progress = transform.Find("ProgressBar/Progress");
            gameObject.SetActive(false);
        }

        internal void Update()
        {
            remainingTime -= Time.deltaTime;
            // The fill equals the elapsed fraction: 1.5 s remaining of 2 s gives an x scale of
            // 0.25.
            progress.localScale = new Vector3(1f - remainingTime / totalTime, 1f, 1f);
            gameObject.SetActive(remainingTime > 0f);
        }

        internal void SetText(string text)
        {
            this.text.text = text;
        }

        internal void SetProgress(float remainingTime, float totalTime)
        {
            this.remainingTime = remainingTime;
            this.totalTime = totalTime;
        }
    }
}
