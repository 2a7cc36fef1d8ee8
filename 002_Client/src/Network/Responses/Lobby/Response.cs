namespace Client.Network.Responses.Lobby {
    /// <summary>
    /// Base of the lobby responses: error is null or empty when the request succeeded.
    /// </summary>
    public abstract class Response {
        public string error;

        public bool HasError {
            get { return !string.IsNullOrEmpty(error); }
        }
    }
}
