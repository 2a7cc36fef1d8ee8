using System;

namespace Client.Lobby
{
    /// <summary>
    /// The result of a finished match as the server sends it: place, kills, life time, rating
    /// change, reward and chest. playerKicked marks a player removed from the match.
    /// </summary>
    [Serializable]
    public class MatchResultInfo
    {
        public string matchId;
        public bool playerKicked;

        public int place;
        public int killsCount;
        public int lifeTime;
        public int receivedRating;

        public RewardInfo reward;
        public ChestInfo chest;
    }
}
