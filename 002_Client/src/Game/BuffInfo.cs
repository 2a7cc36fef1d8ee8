using Client.Game.Buffs;

namespace Client.Game
{
    /// <summary>
    /// The state of one buff on an avatar: active, its amount, and the ticks of period seconds
    /// that remain. inactiveTime is when an ended buff's effect was switched off.
    /// </summary>
    public class BuffInfo
    {
        public BuffType buffType;
        public bool isActive;
        public float amount;
        public float period;
        public int remainingTicks;
        public float inactiveTime;
    }
}
