/*
 * Byte-backed matchmaking states, from inactive through found, not found or failed.
 */
namespace Client.Network.Lobby {
    public enum MatchMakingStatus : byte {
        Inactive,
        InProgress,
        MatchFound,
        MatchNotFound,
        Failed
    }
}
