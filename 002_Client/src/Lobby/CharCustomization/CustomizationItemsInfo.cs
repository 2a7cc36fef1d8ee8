using System;
using Client.Game;
using Client.MonoBehaviours;

namespace Client.Lobby.CharCustomization {
    /// <summary>
    /// The table of customization items, taken once by Init from the game's settings.
    /// </summary>
    public static class CustomizationItemsInfo {
        private static ItemData[] items = new ItemData[0];

        public static void Init() {
            items = Settings.Instance.charCustomizationItems.items.ToArray();
        }

        /// <summary>
        /// The item of that type and code that the character can wear, or null.
        /// </summary>
        public static ItemData GetItem(CharacterType characterType, ItemType type, string name) {
            foreach (var item in items) {
                if (item != null && item.type == type && item.name == name && Array.IndexOf(item.characterTypes, characterType) >= 0)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// The character's default skin, or null.
        /// </summary>
        public static ItemData GetBaseSkinItem(CharacterType characterType) {
            foreach (var item in items) {
                if (item != null && item.type == ItemType.Skin && item.isDefault && Array.IndexOf(item.characterTypes, characterType) >= 0)
                    return item;
            }
            return null;
        }
    }
}
