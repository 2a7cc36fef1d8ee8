/*
 * Byte-sized connection states for the match network: disconnected, connecting, connected.
 */
namespace Client.Network.Game {
    public enum GameNetworkStatus : byte {
        Disconnected,
        Connecting,
        Connected
    }
}
