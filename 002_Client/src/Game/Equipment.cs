using Client.Game.Attributes;
using Client.Game.Items;
using Client.MonoBehaviours;

namespace Client.Game
{
    /// <summary>
    /// The items an avatar holds in its equipment slots (-1 for an empty slot). itemHash packs
    /// each slot's item id plus one into one byte, slot i in byte i, as the packets carry it.
    /// </summary>
    public class Equipment
    {
        private const int SlotCount = 4;
        private readonly int[] items = { -1, -1, -1, -1 };

        public int itemHash
        {
            get
            {
                int hash = 0;
                for (int i = 0; i < SlotCount; i++)
                {
                    hash |= ((items[i] + 1) & 0xff) << (i * 8);
                }

                return hash;
            }
        }

        public int PeekItem(EquipmentSlotType slot)
        {
            return slot == EquipmentSlotType.None ? -1 : items[(int)slot];
        }

        /// <summary>
        /// Puts the item in the slot and returns the item it replaces, or -1. Slot None takes the
        /// slot from the item's own: a melee weapon or a drone goes to its slot, a primary weapon
        /// to the first free weapon slot, else it replaces the primary one.
        /// </summary>
        public int EquipItem(int itemId, EquipmentSlotType slot)
        {
            if (itemId < 0)
            {
                return -1;
            }

            if (slot == EquipmentSlotType.None)
            {
                slot = SlotFor(itemId);
            }

            int replaced = items[(int)slot];
            items[(int)slot] = itemId;
            return replaced;
        }

        /// <summary>
        /// Empties the slot and returns the item it held, or -1.
        /// </summary>
        public int UnequipItem(EquipmentSlotType slot)
        {
            if (slot == EquipmentSlotType.None)
            {
                return -1;
            }

            int item = items[(int)slot];
            items[(int)slot] = -1;
            return item;
        }

        /// <summary>
        /// Sets every slot from a hash that itemHash made.
        /// </summary>
        public void EquipFromHash(int hash)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                items[i] = ((hash >> (i * 8)) & 0xff) - 1;
            }
        }

        /// <summary>
        /// Adds the modifiers of the weapon in hand: the melee weapon during a melee hit, else the
        /// primary weapon, else the melee weapon.
        /// </summary>
        internal void AddModifiers(AttributesContainer attributes, bool isMeleeHit)
        {
            int itemId = isMeleeHit || items[(int)EquipmentSlotType.PrimaryWeapon] < 0
                ? items[(int)EquipmentSlotType.MeleeWeapon]
                : items[(int)EquipmentSlotType.PrimaryWeapon];
            if (itemId >= 0)
            {
                attributes.AddModifiers(Settings.Instance.itemSettings.GetItem(itemId));
            }

            int drone = items[(int)EquipmentSlotType.Drone];
            if (drone >= 0)
            {
                attributes.AddModifiers(Settings.Instance.itemSettings.GetItem(drone));
            }
        }

        private EquipmentSlotType SlotFor(int itemId)
        {
            switch (Settings.Instance.itemSettings.GetItem(itemId).slot)
            {
                case SlotType.MeleeWeapon:
                    return EquipmentSlotType.MeleeWeapon;
                case SlotType.Drone:
                    return EquipmentSlotType.Drone;
                default:
                    if (items[(int)EquipmentSlotType.PrimaryWeapon] < 0)
                    {
                        return EquipmentSlotType.PrimaryWeapon;
                    }

                    return items[(int)EquipmentSlotType.SecondaryWeapon] < 0
                        ? EquipmentSlotType.SecondaryWeapon
                        : EquipmentSlotType.PrimaryWeapon;
            }
        }
    }
}
