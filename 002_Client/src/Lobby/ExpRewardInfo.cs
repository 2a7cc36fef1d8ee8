/*
 * Serializable experience grant: an amount and the reason for it.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct ExpRewardInfo
    {
        public int expCount;
        public string reason;
    }
}
