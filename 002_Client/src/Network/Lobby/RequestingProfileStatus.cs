/*
 * Byte-backed states of a profile request, from inactive to success.
 */
namespace Client.Network.Lobby {
    public enum RequestingProfileStatus : byte {
        Inactive,
        InProgress,
        Failed,
        Success
    }
}
