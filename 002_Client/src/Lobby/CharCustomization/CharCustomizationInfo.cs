using Client.Game;
using Client.Network.Lobby;

namespace Client.Lobby.CharCustomization {
    /// <summary>
    /// The items each character wears, from the server's customization data. An item's code ends
    /// with its type's name (e.g. "...Skin", "...Parachute").
    /// </summary>
    public class CharCustomizationInfo {
        private readonly _CharCustomizationInfo info;

        public CharCustomizationInfo(_CharCustomizationInfo info) {
            this.info = info;
        }

        /// <summary>
        /// The worn item of that type as an owned good; an uninitialized info when the character
        /// wears none.
        /// </summary>
        public VirtualGoodInfo GetItem(CharacterType characterType, ItemType itemType) {
            int index = (int)characterType;
            if (info.characters != null && index < info.characters.Length && info.characters[index].items != null) {
                foreach (var code in info.characters[index].items) {
                    if (code != null && code.EndsWith(itemType.ToString()))
                        return new VirtualGoodInfo { name = code, possessionAmount = 1, initialized = true };
                }
            }
            return new VirtualGoodInfo();
        }
    }
}
