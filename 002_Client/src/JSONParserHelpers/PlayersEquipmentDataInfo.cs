/*
 * Serializable list of player equipment entries, each naming the player, item id, slot and item
 * name, with isEquipped held as an int.
 */
using System;

namespace Client.JSONParserHelpers
{
    [Serializable]
    public struct PlayersEquipmentDataInfo
    {
        [Serializable]
        public struct PlayersEquipmentInfo
        {
            public int playerId;
            public int itemId;
            public int slot;
            public string itemName;
            public int isEquipped;
        }

        public PlayersEquipmentInfo[] itemsData;
    }
}
