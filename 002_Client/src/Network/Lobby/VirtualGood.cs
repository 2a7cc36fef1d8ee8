/*
 * Shop item with a code, name and description, the reward goods it bundles, and gold and silver
 * prices.
 */
namespace Client.Network.Lobby {
    public struct VirtualGood {
        public string code;
        public string name;
        public string description;
        public Client.Lobby.RewardInfo.VirtualGood[] content;
        public int costGold;
        public int costSilver;
    }
}
