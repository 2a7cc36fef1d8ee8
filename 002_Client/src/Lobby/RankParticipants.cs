/*
 * Serializable wrapper around an array of leaderboard participants.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct RankParticipants
    {
        public LeaderboardParticipant[] participants;
    }
}
