/*
 * Serializable pairing of a background kind with the UI Image used for it.
 */
using UnityEngine.UI;

namespace Client.MainMenu.UI {
    [System.Serializable]
    public struct BackSetting {
        public BackType type;
        public Image    image;
    }
}
