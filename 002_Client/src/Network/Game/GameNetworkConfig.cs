/*
 * Holds one shared constant: the packet send interval, 0.05 as a float.
 */
namespace Client.Network.Game {
    internal static class GameNetworkConfig {
        public const float PacketSendInterval = 0.05f;
    }
}
