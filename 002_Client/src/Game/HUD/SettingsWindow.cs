/*
 * Builds the in-match settings popup and the HUD button that opens it, both placed on the HUD
 * canvas. The popup starts hidden; its main-menu button sends exit-match analytics and loads the
 * main menu, while its close button, or holding Escape while it is open, just hides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class SettingsWindow
    {
        readonly GameObject window;
        internal readonly GameObject settingsButtonObject;
        internal bool IsActive => window.activeSelf;

        internal SettingsWindow(HUDView hud)
        {

            window = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/Settings"), hud.canvas.transform, false);
            window.SetActive(false);

            // Hides the window before reporting the exit and loading the menu.
            window.transform.Find<Button>("Window/MainMenuButton").onClick.AddListener(() =>
            {
                window.SetActive(false);
                hud.gameManager.SendAnalyticsExitMatch();
                Main.LoadMainMenu(true, true);
            });

            window.transform.Find<Button>("Window/CloseButton").onClick.AddListener(() =>
            {
                window.SetActive(false);
            });

            settingsButtonObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/HUD/SettingsButton"), hud.canvas.transform, false);
            settingsButtonObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                window.SetActive(true);
            });
        }

        /// <summary>
        /// Must be called each frame for Escape to close the window; the key is only checked while
        /// the window is open.
        /// </summary>
        internal void Update()
        {
            if (window.activeSelf)
            {
                if (Input.GetKey(KeyCode.Escape))
                {
                    window.SetActive(false);
                }
            }
        }
    }
}
