/*
 * Popup contract: show, hide, a visibility flag, and a float scale factor.
 */
namespace Client.UI.Popups {
    internal interface IPopupObject {
        void Show();
        void Hide();

        bool IsVisible {get; }

        void SetScaleFactor(float scale); 
    }
}
