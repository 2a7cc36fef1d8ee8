using System;
using Client.Game.Items;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Chests: the share of spawn points that get one (pointAmount) and of chests that are
    /// traps (badChestAmount), each rarity's chance and item count, and the opening.
    /// </summary>
    [Serializable]
    public class ChestLootSettings
    {
        [Serializable]
        public class ChestSettings
        {
            public Rarity rarity;
            public float probability;
            public int minAmount = 1;
            public int maxAmount = 1;
        }

        public ChestSettings[] chestSettings = new ChestSettings[0];
        public float pointAmount = 0.5f;
        public float badChestAmount;
        public float openDistance = 2f;
        public float openTime = 2f;
        public float maxMoveSpeedForOpen = 0.5f;
    }
}
