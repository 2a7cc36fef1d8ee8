/*
 * Reads the item table in Settings.Instance once, when the object is built, and keeps what it
 * finds in readonly fields. The constructor looks up a fixed set of item names through IdOf, one
 * per field. It then scans the whole Items array to map each consumable's name to its position.
 * Settings.Instance and its itemSettings must already be loaded before construction. Later changes
 * to the table are not reflected, because every value here is set only in the constructor.
 */
using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;

namespace Client.Game
{
    /// <summary>
    /// The ids of the items the game's rules name, found by name in the item table of the
    /// settings (-1 for an item the table does not hold), and the consumables by name.
    /// </summary>
    internal class ItemManager
    {
        /// <summary>
        /// Weapon ids, one per weapon name and rarity suffix. Each holds whatever IndexOf returned
        /// for that exact name, so a misspelled or renamed entry gives that call's result for a
        /// missing name, not an exception here.
        /// </summary>
        internal readonly int knifeItemId;
        internal readonly int pistolItemId;
        internal readonly int pistolUncommonItemId;
        internal readonly int uziItemId;
        internal readonly int uziUncommonItemId;
        internal readonly int uziRareItemId;
        internal readonly int shotgunItemId;
        internal readonly int shotgunUncommonItemId;
        internal readonly int shotgunRareItemId;
        internal readonly int assaultRifleItemId;
        internal readonly int assaultRifleUncommonItemId;
        internal readonly int assaultRifleRareItemId;
        internal readonly int crossbowItemId;
        internal readonly int crossbowUncommonItemId;
        internal readonly int crossbowRareItemId;
        internal readonly int sniperRareItemId;
        internal readonly int sniperEpicItemId;
        internal readonly int minigunRareItemId;
        internal readonly int minigunEpicItemId;
        /// <summary>
        /// Consumable and skill ids, looked up the same way as the weapon ids above.
        /// </summary>
        internal readonly int MedkitItemId;
        internal readonly int GrenadeItemId;
        internal readonly int MolotovItemId;
        internal readonly int MineItemId;
        internal readonly int ChestMineItemId;
        internal readonly int TrapItemId;
        internal readonly int TurretItemId;
        internal readonly int ShieldItemId;
        internal readonly int BerserkItemId;
        internal readonly int BoulderItemId;
        internal readonly int RollItemId;
        internal readonly int BarrageFireItemId;
        internal readonly int DamageReductionItemId;

        /// <summary>
        /// The consumable items by name.
        /// </summary>
        internal readonly Dictionary<string, int> consumableItemsMap = new Dictionary<string, int>();

        /// <summary>
        /// All lookups run here, so constructing an ItemManager costs one IndexOf call per field
        /// plus one pass over the table.
        /// </summary>
        internal ItemManager()
        {
            knifeItemId = IdOf("Knife");
            pistolItemId = IdOf("Pistol");
            pistolUncommonItemId = IdOf("Pistol_Uncommon");
            uziItemId = IdOf("Uzi");
            uziUncommonItemId = IdOf("Uzi_Uncommon");
            uziRareItemId = IdOf("Uzi_Rare");
            shotgunItemId = IdOf("Shotgun");
            shotgunUncommonItemId = IdOf("Shotgun_Uncommon");
            shotgunRareItemId = IdOf("Shotgun_Rare");
            assaultRifleItemId = IdOf("AssaultRifle");
            assaultRifleUncommonItemId = IdOf("AssaultRifle_Uncommon");
            assaultRifleRareItemId = IdOf("AssaultRifle_Rare");
            crossbowItemId = IdOf("Crossbow");
            crossbowUncommonItemId = IdOf("Crossbow_Uncommon");
            crossbowRareItemId = IdOf("Crossbow_Rare");
            sniperRareItemId = IdOf("SniperRifle_Rare");
            sniperEpicItemId = IdOf("SniperRifle_Epic");
            minigunRareItemId = IdOf("Minigun_Rare");
            minigunEpicItemId = IdOf("Minigun_Epic");
            MedkitItemId = IdOf("Medkit");
            GrenadeItemId = IdOf("Grenade");
            MolotovItemId = IdOf("Molotov");
            MineItemId = IdOf("Mine");
            ChestMineItemId = IdOf("ChestMine");
            TrapItemId = IdOf("Trap");
            TurretItemId = IdOf("Turret");
            ShieldItemId = IdOf("Shield");
            BerserkItemId = IdOf("Berserk");
            BoulderItemId = IdOf("Boulder");
            RollItemId = IdOf("Roll");
            BarrageFireItemId = IdOf("BarrageFire");
            DamageReductionItemId = IdOf("DamageReduction");

            // The loop index i is the item's position in this array, and that position is what the
            // map stores.
            ItemSettings.ItemInfo[] items = Settings.Instance.itemSettings.Items;
            for (int i = 0; i < items.Length; i++)
            {
                // The is-check is false for a null data, so the name is read only from real
                // consumables; subclasses of ConsumableItemData count too. For duplicate names the
                // ContainsKey test keeps the first: if "Medkit" sits at 3 and 9, the map holds 3.
                if (items[i].data is ConsumableItemData && !consumableItemsMap.ContainsKey(items[i].data.name))
                {
                    consumableItemsMap.Add(items[i].data.name, i);
                }
            }
        }

        /// <summary>
        /// Shared lookup for every named field; it reads Settings.Instance on each call.
        /// </summary>
        private static int IdOf(string name)
        {
            return Settings.Instance.itemSettings.IndexOf(name);
        }
    }
}
