namespace Client.Game.Items
{
    /// <summary>
    /// A game item of the item table: its slot and the buff it gives (ticks of buffPeriod
    /// seconds, amount per tick up to buffMaxAmount).
    /// </summary>
    public partial class ItemData : UnityEngine.Object
    {
        public SlotType slot;
        public int buffTicks;
        public float buffPeriod;
        public float buffAmount;
        public float buffMaxAmount;
    }
}
