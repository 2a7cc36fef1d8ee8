/*
 * Serializable tournament reward: a place requirement, its chests and a reward.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct TournamentRewardInfo
    {
        public int placeRequirement;
        
        public ChestInfo[] chests;
        public RewardInfo reward;
    }
}
