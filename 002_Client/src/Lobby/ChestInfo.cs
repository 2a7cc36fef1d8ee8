/*
 * Serializable chest description: its name, cracking time and reward.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct ChestInfo
    {
        public string name;
        
        public float crackingTime;
        
        public RewardInfo reward;
    }
}
