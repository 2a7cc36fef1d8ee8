using System;

namespace Client.Lobby.CharLevel {
    /// <summary>
    /// The player's level, total experience and the levels whose reward is still to be taken.
    /// version changes whenever the server sends new level data.
    /// </summary>
    [Serializable]
    public class ProfileLevelInfo {
        public ushort   level = 1;
        public int      experience;
        public ushort   version;
        public ushort[] availableLevelRewards = new ushort[0];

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
