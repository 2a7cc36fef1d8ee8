using System;
using System.Collections.Generic;
using Client.Game;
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
        }

        public Entry[] entries = new Entry[0];

        [NonSerialized] public List<ItemData> items = new List<ItemData>();

        public int Count { get { return items.Count; } }

        public void Init()
        {
            items = new List<ItemData>();
            foreach (Entry entry in entries)
            {
                ItemData item = entry.type == ItemType.Skin ? new SkinItemData { compensation = entry.compensation } : new ItemData();
                item.name = entry.name;
                item.type = entry.type;
                item.isDefault = entry.isDefault;
                item.characterTypes = entry.characterTypes;
                items.Add(item);
            }
        }
    }
}
