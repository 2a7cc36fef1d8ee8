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
        /// Total experience that reaches this level.
        /// </summary>
        public int              expRequirement;
        public RewardInfo.VirtualGood[] currenciesReward;
        public RewardInfo.VirtualGood[] vGoodsReward;
    }
}
