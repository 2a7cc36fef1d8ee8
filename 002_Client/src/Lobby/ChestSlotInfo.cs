using System;

namespace Client.Lobby
{
    /// <summary>
    /// One chest slot: the chest in it and when its cracking ends. An empty slot has a chest
    /// without a name. Opening before the end costs gold for the time left, at the server's
    /// price of goldPerHour, rounded up.
    /// </summary>
    [Serializable]
    public class ChestSlotInfo
    {
        public int SlotNum;
        public ChestInfo chest;
        /// <summary>
        /// When cracking ends; DateTime.MinValue while cracking has not started.
        /// </summary>
        public DateTime endTime;
        public float goldPerHour;

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(chest.name); }
        }

        /// <summary>
        /// Seconds left until the chest opens for free: its whole cracking time before cracking
        /// starts, never below zero.
        /// </summary>
        public float GetTimeLeft()
        {
            if (endTime == DateTime.MinValue)
                return chest.crackingTime;
            var left = (float)(endTime - DateTime.UtcNow).TotalSeconds;
            return left > 0 ? left : 0;
        }

        public int GetCrackingCost()
        {
            float left = GetTimeLeft();
            if (left <= 0)
                return 0;
            return (int)Math.Ceiling(left / 3600f * goldPerHour);
        }
    }
}
