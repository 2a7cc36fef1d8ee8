using UnityEngine;

namespace Client.Game.Items
{
    /// <summary>
    /// Loads the HUD sprite of an item from Resources, from the folder of its slot type, e.g.
    /// "Sprites/Items/PrimaryWeapon/ak". A missing sprite gives null.
    /// </summary>
    static class ItemsSpritesLoader
    {
        public static Sprite DownloadSprite(string name, SlotType slot)
        {
            return Resources.Load<Sprite>(string.Format("Sprites/Items/{0}/{1}", slot, name));
        }
    }
}
