/*
 * Menu button themes, numbered from zero; Unknown is the last, at six.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI {
    public enum ButtonTheme {
        Messages,
        Shop,
        Characters,
        Friends,
        Inventory,
        Tasks,
        Unknown
    }
}
