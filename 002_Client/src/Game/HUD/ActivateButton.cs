/*
 * Instantiates the activate button prefab under the HUD canvas and shows or hides it only through
 * a concealer updated by the HUD, while callers subscribe to its click event.
 */
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    internal class ActivateButton
    {
        private Button button;
        private IObjectConcealer buttonConcealer;

        internal ActivateButton(HUDView hud)
        {
            Button prefabButton = Resources.Load<Button>("Prefabs/UI/HUD/ActivateButton");
            button = Object.Instantiate(prefabButton, hud.canvas.transform);
            var concealer = new AlphaScaleConcealer(button.gameObject, false);
            concealer.SetUpdater(hud);
            buttonConcealer = concealer;
        }

        internal void Show()
        {
            buttonConcealer.Show();
        }

        internal void Hide()
        {
            buttonConcealer.Hide();
        }

        /// <summary>
        /// Returns the instantiated button's own event, so listeners attach directly to that
        /// button.
        /// </summary>
        internal Button.ButtonClickedEvent OnClick
        {
            get { return button.onClick; }
        }
    }
}
