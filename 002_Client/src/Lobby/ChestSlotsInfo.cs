using System;

namespace Client.Lobby
{
    /// <summary>
    /// The player's chest slots and which slot a chest went into last.
    /// </summary>
    [Serializable]
    public class ChestSlotsInfo
    {
        public ChestSlotInfo[] Slots = new ChestSlotInfo[0];
        /// <summary>
        /// SlotNum of the slot that took the last chest; -1 when none did.
        /// </summary>
        public int lastInvolvedSlotNum = -1;

        /// <summary>
        /// The slot that took the last chest, or an empty slot when there is none.
        /// </summary>
        public ChestSlotInfo GetLastOneInvolved()
        {
            if (Slots != null)
            {
                foreach (var slot in Slots)
                {
                    if (slot != null && slot.SlotNum == lastInvolvedSlotNum)
                        return slot;
                }
            }
            return new ChestSlotInfo { SlotNum = -1 };
        }
    }
}
