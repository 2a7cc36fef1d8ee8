/*
 * Serializable customization lists: the characters array holds one string array of item entries
 * per character.
 */
using System;
using UnityEngine.Serialization;

namespace Client.Network.Lobby {
    [Serializable]
    public struct _CharCustomizationElements {
        public string[] items;
    }

    [Serializable]
    public struct _CharCustomizationInfo {
        public _CharCustomizationElements[] characters;
    }
}
