/*
 * Serializable wrapper around an array of ExpRewardInfo entries.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct ExperienceRewardsInfo
    {
        public ExpRewardInfo[] rewards;
    }
}
