/*
 * Blocks the main menu with a waiting overlay while the player is authorized but their profile
 * hasn't arrived. Update polls the lobby each frame. UpdateShow instantiates the overlay and
 * disables the menu's GraphicRaycaster. When authorization is lost or the profile is received,
 * UpdateHide plays the hide clip, destroys the instance once the clip's length has passed, and
 * re-enables input.
 */
using Client.Network.Lobby;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class WaitingProfileScreen
    {
        private ILobbyNetwork lobby;
        private GraphicRaycaster raycaster;
        private Transform screenPrefab;
        private Screen screen;

        public WaitingProfileScreen(ILobbyNetwork lobbyNetwork, GraphicRaycaster menuRaycaster)
        {
            raycaster = menuRaycaster;
            lobby = lobbyNetwork;
            screenPrefab = Resources.Load<Transform>("Prefabs/UI/MainMenu/WaitingProfileScreen");
        }

        public void Update()
        {
            UpdateShow();
            UpdateHide();
        }

        private void UpdateShow()
        {
            if (!lobby.IsAuthorized)
                return;
            // A non-null screen marks the overlay as already up, so only one instance exists at a
            // time.
            if (screen != null)
                return;
            if (lobby.ProfileReceived)
                return;

            screen = BuildScreen();
            screen.Show();
    
            raycaster.enabled = false;
        }

        private void UpdateHide()
        {
            if (screen == null)
                return;

            if (!lobby.IsAuthorized || lobby.ProfileReceived)
            {
                screen.Hide();
                // Destruction is delayed by the hide clip's length so the clip can finish before
                // the object is removed.
                screen.Destroy(screen.HideAnimLength);
                screen = null;

                raycaster.enabled = true;
            }
        }

        /// <summary>
        /// Wraps one instantiated overlay; the prefab root must carry an Animation with clips named
        /// ShowMenuAlpha and HideMenuAlpha.
        /// </summary>
        class Screen
        {
            private static string showAnimName = "ShowMenuAlpha";
            private static string hideAnimName = "HideMenuAlpha";

            private Animation anim;
            private Transform root;

            public Screen(Transform root)
            {
                anim = root.GetComponent<Animation>();
                this.root = root;
            }

            public float HideAnimLength
            {
                get { return anim[hideAnimName].length; }
            }

            public void Show()
            {
                anim.Play(showAnimName);
            }

            public void Hide()
            {
                anim.Play(hideAnimName);
            }

            public void Destroy(float timeDelay)
            {
                GameObject.Destroy(root.gameObject, timeDelay);
            }
        }

        private Screen BuildScreen()
        {
            return new Screen(GameObject.Instantiate(screenPrefab));
        }
    }
}
