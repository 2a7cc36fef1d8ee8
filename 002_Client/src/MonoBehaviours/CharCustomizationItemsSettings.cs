using System;
using System.Collections.Generic;
using Client.Game;
using ConsumableItemData = Client.Game.Items.ConsumableItemData;
using Client.Lobby.CharCustomization;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The customization items the game knows (the skins bots wear and special offers name),
    /// built by Init from the entries of the file.
    /// </summary>
    [Serializable]
    public class CharCustomizationItemsSettings
    {
        /// <summary>
        /// An entry of the file: a skin or another customization item.
        /// </summary>
        [Serializable]
        public class Entry
        {
            public string name;
            public ItemType type;
            public bool isDefault;
            public CharacterType[] characterTypes = new CharacterType[0];
            public int compensation;
            public string[] skills = new string[0];
        }

        public Entry[] entries = new Entry[0];

        [NonSerialized] public List<ItemData> items = new List<ItemData>();

        public int Count { get { return items.Count; } }

        /// <summary>
        /// A skin's skills are the consumable items of itemSettings that its entry names.
        /// </summary>
        public void Init(ItemSettings itemSettings)
        {
            items = new List<ItemData>();
            foreach (Entry entry in entries)
            {
                ItemData item = entry.type == ItemType.Skin ? new SkinItemData { compensation = entry.compensation, skills = GetSkills(entry, itemSettings) } : new ItemData();
                item.name = entry.name;
                item.type = entry.type;
                item.isDefault = entry.isDefault;
                item.characterTypes = entry.characterTypes;
                items.Add(item);
            }
        }

        private static ConsumableItemData[] GetSkills(Entry entry, ItemSettings itemSettings)
        {
            var skills = new List<ConsumableItemData>();
            foreach (string skill in entry.skills)
            {
                var data = itemSettings.GetItem(itemSettings.IndexOf(skill)) as ConsumableItemData;
                if (data != null)
                    skills.Add(data);
            }
            return skills.ToArray();
        }
    }
}
