using System;
using System.Reflection;
using Client.Game.Items;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The item table: an item's id is its index. Each entry of the file names its kind (Item,
    /// Weapon, Consumable, PassiveSkill, Modifier), its base item (the item whose ammunition and
    /// inventory count it shares; its own id when -1), its fields and its chances in chests. Init builds the items.
    /// easyModeItems are the ids of the easy game's starting loot.
    /// </summary>
    [Serializable]
    public class ItemSettings
    {
        /// <summary>
        /// An item of the table and its base item.
        /// </summary>
        public class ItemInfo
        {
            public ItemData data;
            public int baseItem;
            public ChestDropSettings[] chestDropSettings;
        }

        /// <summary>
        /// The weight of an item among the loot of a chest of the rarity.
        /// </summary>
        [Serializable]
        public class ChestDropSettings
        {
            public Rarity rarity;
            public float chance;
        }

        /// <summary>
        /// An entry of the file.
        /// </summary>
        [Serializable]
        public class ItemEntry
        {
            public string kind = "Item";
            public int baseItem = -1;
            public ItemFields fields = new ItemFields();
            public ChestDropSettings[] chestDropSettings = new ChestDropSettings[0];
        }

        public ItemEntry[] items = new ItemEntry[0];
        public int[] easyModeItems = new int[0];

        [NonSerialized] private ItemInfo[] infos = new ItemInfo[0];

        public ItemInfo[] Items { get { return infos; } }

        /// <summary>
        /// Builds the items from the entries.
        /// </summary>
        public void Init()
        {
            infos = new ItemInfo[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                ItemEntry entry = items[i];
                infos[i] = new ItemInfo
                {
                    data = CreateItem(entry.kind, entry.fields),
                    baseItem = entry.baseItem >= 0 ? entry.baseItem : i,
                    chestDropSettings = entry.chestDropSettings ?? new ChestDropSettings[0]
                };
            }
        }

        public ItemData GetItem(int id)
        {
            return id >= 0 && id < infos.Length ? infos[id].data : null;
        }

        /// <summary>
        /// The id of the first item with the name, or -1.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].data != null && infos[i].data.name == name)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// A new item of the kind, with the fields its class has.
        /// </summary>
        public static ItemData CreateItem(string kind, ItemFields fields)
        {
            ItemData item;
            switch (kind)
            {
                case "Weapon":
                    item = new WeaponItemData();
                    break;
                case "Consumable":
                    item = new ConsumableItemData();
                    break;
                case "PassiveSkill":
                    item = new PassiveSkill();
                    break;
                case "Modifier":
                    item = new ItemModifier();
                    break;
                default:
                    item = new ItemData();
                    break;
            }

            if (fields != null)
            {
                // Each public field of the item takes the value of the field of the same name.
                foreach (FieldInfo field in item.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    FieldInfo source = typeof(ItemFields).GetField(field.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (source != null && source.FieldType == field.FieldType)
                    {
                        field.SetValue(item, source.GetValue(fields));
                    }
                }

                item.name = fields.name;
            }

            return item;
        }
    }
}
