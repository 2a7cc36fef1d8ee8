using System.Collections.Generic;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// Orders loot for the local avatar's pick-up list: the rarer item first and, at equal rarity,
    /// the one nearer to the local avatar. Without a local avatar only rarity counts.
    /// </summary>
    internal class LocalAvatarItemsComparer : IComparer<LootManager.ItemInstance>
    {
        private readonly GameManager gameManager;

        public LocalAvatarItemsComparer(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        public int Compare(LootManager.ItemInstance x, LootManager.ItemInstance y)
        {
            // Rarity values grow from Common to Legendary, so the higher value goes first.
            int byRarity = y.itemData.rarity.CompareTo(x.itemData.rarity);
            if (byRarity != 0)
                return byRarity;

            var localAvatar = gameManager.AvatarManager.LocalAvatar;
            if (localAvatar == null)
                return 0;

            Vector3 avatarPosition = localAvatar.character.transform.position;
            float xDistance = (x.gameObject.transform.position - avatarPosition).sqrMagnitude;
            float yDistance = (y.gameObject.transform.position - avatarPosition).sqrMagnitude;
            return xDistance.CompareTo(yDistance);
        }
    }
}
