using System;

namespace Client.Lobby
{
    /// <summary>
    /// Currencies and virtual goods given together, with the reason they were given.
    /// </summary>
    [Serializable]
    public class RewardInfo
    {
        public VirtualGood[] currencies;
        public VirtualGood[] VGoods;
        public string reason;

        /// <summary>
        /// One rewarded good: its short code and quantity. A quantity of -1 marks a good that is
        /// already owned and is not shown.
        /// </summary>
        [Serializable]
        public struct VirtualGood
        {
            public string name;
            public float quantity;
            public string comment;
        }
    }
}
