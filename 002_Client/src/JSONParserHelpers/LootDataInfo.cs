/*
 * Serializable shape for loot data: an array of entries, each with position and rotation as float
 * arrays, plus owner, instance id, name and slot.
 */
using System;

namespace Client.JSONParserHelpers
{
    [Serializable]
    public struct LootDataInfo
    {
        [Serializable]
        public struct LootInfo
        {
            public float[] position;
            public float[] rotation;
            public int ownerId;
            public int instanceId;
            public string name;
            public int slot;
        }

        public LootInfo[] lootData;
    }
}
