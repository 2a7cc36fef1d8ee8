using Client.UI;
using UnityEngine;

namespace Client.Game.HUD.ResourceManager
{
    /// <summary>
    /// Shows the frames counted over each second of real time on its label, and in a multiplayer
    /// game the latency to the server in milliseconds beside them, e.g. "60 FPS / 85 ms".
    /// </summary>
    internal class FPSCounter : MonoBehaviour
    {
        /// <summary>
        /// Set by HUDView; its latency is shown when it is a multiplayer game.
        /// </summary>
        public GameManager gameManager;

        private const float interval = 1f;

        private ITextMeshProUGUIAdapter label;
        private int frames;
        private float elapsed;

        private void Awake()
        {
            label = GetComponent<ITextMeshProUGUIAdapter>();
        }

        private void Update()
        {
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed < interval)
                return;

            // Frames over the time actually passed, so a long frame does not inflate the count.
            int fps = Mathf.RoundToInt(frames / elapsed);
            frames = 0;
            elapsed = 0f;

            if (label == null)
                return;

            var multiplayerGameManager = gameManager as MultiplayerGameManager;
            if (multiplayerGameManager != null)
                label.Text = string.Format("{0} FPS / {1} ms", fps, (int)(multiplayerGameManager.Latency * 1000));
            else
                label.Text = string.Format("{0} FPS", fps);
        }
    }
}
