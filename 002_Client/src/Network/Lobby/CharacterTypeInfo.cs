/*
 * Serializable character-type data: a list of passive abilities, each with an int type and
 * absolute and relative float quantities.
 */
using System;
using UnityEngine.Serialization;

namespace Client.Network.Lobby {
    [Serializable]
    public struct CharacterTypeInfo {
        public PassiveAbilityInfo[] passiveAbilities;
        [Serializable]
        public struct PassiveAbilityInfo {
            public int      type;
            public float  quantityAbsolute;
            public float  quantityRelative;
        }
    }
}
