/*
 * Minimal view contract with only Show and Hide.
 */
using UnityEngine;

namespace Client.UI {
    public interface IMenuView {
        void Show();
        void Hide();
    }
}
