namespace Client.Network.Responses.Lobby {
    /// <summary>
    /// Answer to opening a chest slot.
    /// </summary>
    public class OpenChestResponse : Response {
        public enum Status {
            Success,
            NotEnoughGold,
            ConcurrentAccessError,
            UnknownError
        }

        public Status status;
    }
}
