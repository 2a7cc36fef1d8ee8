namespace Client.Network.Responses.Lobby {
    /// <summary>
    /// Answer to linking an outside account. When the account belongs to another profile, that
    /// profile's name and level are given, and with ReturnedOtherAccount its login and password.
    /// </summary>
    public class LinkAccountResponse : Response {
        public enum Result {
            LinkedToCurrentAccount,
            AlreadyLinkedToCurrentAccount,
            AlreadyLinkedToOtherAccount,
            ReturnedOtherAccount
        }

        public Result result;
        public string existsAccountName;
        public int    existsAccountLevel;
        public string login;
        public string password;
    }
}
