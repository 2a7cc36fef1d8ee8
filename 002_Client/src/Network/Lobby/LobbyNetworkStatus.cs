/*
 * Byte-backed lobby connection states: Disconnected, then Connected.
 */
namespace Client.Network.Lobby {
    public enum LobbyNetworkStatus : byte {
        Disconnected,
        Connected
    }
}
