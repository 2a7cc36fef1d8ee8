/*
 * Serializable league table. Each league has a point range, whether points can be lost, an
 * inactivity penalty, a reward name, and points awarded per match place.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct LeagueInfo
    {
        public int minPoints;
        public int maxPoints;
        public bool canLose;
        public int notActivePlayerPenalty;
        public string rewardName;

        public LeagueMatchRewardInfo[] matchRewards;
    }
    
    [Serializable]
    public struct LeagueMatchRewardInfo
    {
        public int place;
        public int points;
    }

    [Serializable]
    public struct RankInfo
    {
        public LeagueInfo[] leagues;
    }
}
