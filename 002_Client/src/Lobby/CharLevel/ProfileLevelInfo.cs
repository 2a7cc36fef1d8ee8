using System;

namespace Client.Lobby.CharLevel {
    /// <summary>
    /// The player's level, total experience and the levels whose reward is still to be taken.
    /// version changes whenever the server sends new level data. A value, so that its version
    /// reads 0 before any is handed in.
    /// </summary>
    [Serializable]
    public struct ProfileLevelInfo {
        public ushort   level;
        public int      experience;
        public ushort   version;
        public ushort[] availableLevelRewards;

        public bool IsRewardAvailable(int level) {
            if (availableLevelRewards == null)
                return false;
            foreach (var rewardLevel in availableLevelRewards) {
                if (rewardLevel == level)
                    return true;
            }
            return false;
        }
    }
}
