using Client.Game;

namespace Client.Lobby.CharCustomization {
    /// <summary>
    /// A customization item (knife, stroke, parachute, skin): its code is the object's name;
    /// characterTypes are the characters that can wear it; a default item is owned from the start.
    /// </summary>
    public class ItemData : UnityEngine.Object {
        public ItemType        type;
        public bool            isDefault;
        public CharacterType[] characterTypes = new CharacterType[0];
    }
}
