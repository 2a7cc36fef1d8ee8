namespace Client.Network.Responses.Lobby {
    /// <summary>
    /// Answer to a purchase: what the purchase gave.
    /// </summary>
    public class BuyVirtualGoodResponse : Response {
        public Client.Lobby.RewardInfo rewardInfo;
    }
}
