/*
 * Two background kinds: with a character shown, or with none.
 */
namespace Client.MainMenu.UI {
    public enum BackType {
        Character,
        NoCharacter
    }
}
