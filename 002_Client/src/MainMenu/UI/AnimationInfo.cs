/*
 * Serializable pairing of a legacy Animation component with its show and hide clip names.
 */
using UnityEngine;

namespace Client.MainMenu.UI {
    [System.Serializable]
    public struct AnimationInfo {
        public Animation animation;
        public string    showAnimName;
        public string    hideAnimName;
    }
}
