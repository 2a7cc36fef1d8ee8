/*
 * Two enums for customization: item categories, and rarity tiers from Gray to Purple.
 */
namespace Client.Lobby.CharCustomization {
    public enum ItemType {
        Knife,
        CorseStroke,
        Parachute,
        Skin
    }

    public enum Rarity {
        Gray,
        Green,
        Blue,
        Purple
    }
}
