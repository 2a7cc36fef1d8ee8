/*
 * Show and hide contract with a visibility flag and button-click events named for the shown-up and
 * hidden-down moments.
 */
using UnityEngine.UI;

namespace Client.UI.Concealers {
    internal interface IObjectConcealer
    {
        bool IsVisible {get;}

        void Show();
        void Hide();

        Button.ButtonClickedEvent OnShownUp {get;}
        Button.ButtonClickedEvent OnHiddenDown {get;}
    }
}
