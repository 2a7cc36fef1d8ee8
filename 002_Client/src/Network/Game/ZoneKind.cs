/*
 * Two zone kinds, Blue and Red, numbered 0 and 1.
 */
namespace Client.Network.Game {
    public enum ZoneKind {
        Blue,
        Red
    }
}
