using System;

namespace Client.Lobby
{
    /// <summary>
    /// A weekly event (tournament) as the server sends it. An id of 0 means no event; endTime is
    /// in milliseconds since the Unix epoch (UTC); reward tells that a reward waits to be taken.
    /// </summary>
    [Serializable]
    public struct WeeklyEventInfo
    {
        /// <summary>
        /// Virtual good that opens the weekly events.
        /// </summary>
        public const string accessItemName = "weekly_event_access";

        public long id;
        public long endTime;
        public int totalPlayers;
        public bool reward;
        public LeaderboardParticipant[] participants;
        public TournamentRewardInfo[] rewardsInfo;
    }
}
