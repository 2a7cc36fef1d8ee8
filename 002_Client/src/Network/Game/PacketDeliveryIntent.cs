/*
 * Three delivery modes: reliable, unreliable, and unreliable but sequenced.
 */
namespace Client.Network.Game {
    public enum PacketDeliveryIntent {
        Reliable,
        Unreliable,
        UnreliableSequenced
    }
}
