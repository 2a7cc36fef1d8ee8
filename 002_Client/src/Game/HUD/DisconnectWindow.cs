using Client.Network.Game;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// Connection window of a multiplayer match: opens while the game network is not connected or
    /// no sync packet came for a while (the game is busy), closes when packets flow again. Each
    /// opening is numbered and reported, and on closing the time spent disconnected is added to
    /// the match's analytics.
    /// </summary>
    internal class DisconnectWindow : MonoBehaviour
    {
        /// <summary>
        /// Set by HUDView; null in single-player games, where the window never opens.
        /// </summary>
        public MultiplayerGameManager multiplayerGameManager;

        [SerializeField]
        private GameObject window;

        private bool isOpen;
        private float openTime;
        private int windowIndex;

        private void Awake()
        {
            if (window != null)
                window.SetActive(false);
        }

        private void Update()
        {
            if (multiplayerGameManager == null)
                return;

            bool connectionLost = multiplayerGameManager.IsBusy
                                  || multiplayerGameManager.gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected;

            if (connectionLost && !isOpen)
            {
                isOpen = true;
                openTime = Time.time;
                windowIndex++;
                if (window != null)
                    window.SetActive(true);
                multiplayerGameManager.DisconnectWindowStateChange(true, windowIndex, 0f);
            }
            else if (!connectionLost && isOpen)
            {
                isOpen = false;
                float totalTime = Time.time - openTime;
                if (window != null)
                    window.SetActive(false);
                multiplayerGameManager.AddDisconnectTime(totalTime);
                multiplayerGameManager.DisconnectWindowStateChange(false, windowIndex, totalTime);
            }
        }
    }
}
