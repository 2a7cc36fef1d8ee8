/*
 * Serializable wrapper that holds one _CharCustomizationInfo in its data field.
 */
using System;
using UnityEngine.Serialization;

namespace Client.Network.Lobby {
    [Serializable]
    public struct CustomizationInfo {
        public _CharCustomizationInfo data;
    }
}
