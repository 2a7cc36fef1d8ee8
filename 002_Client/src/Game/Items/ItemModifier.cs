namespace Client.Game.Items
{
    /// <summary>
    /// A passive item that changes another item of its holder, the one named skill: its damage
    /// (relativeDamage times, then plus damage), critical chance, range and cooldown, and the
    /// buff (of this item) that its hits give. item is the id of the modifier item the holder
    /// owns.
    /// </summary>
    public class ItemModifier : ItemData
    {
        public string skill;
        public int item = -1;
        public float relativeDamage = 1f;
        public float damage;
        public float critChance;
        public float range;
        public float cooldown;
    }
}
