using System;
using UnityEngine.Serialization;

namespace Client.Lobby.CharLevel {
    /// <summary>
    /// Serializable so Unity can fill level tables from data, and so field names must stay stable.
    /// </summary>
    [Serializable]
    public struct LevelInfo {
        public int              level;
        /// <summary>
        /// Experience needed to reach this level from the start of the previous one, per the level
        /// table.
        /// </summary>
        public int              expRequirement;
        public RewardInfo.VirtualGood[] currenciesReward;
        public RewardInfo.VirtualGood[] vGoodsReward;
    }
}
