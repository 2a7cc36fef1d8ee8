using Client.Game.Attributes;
using Client.Game.Buffs;

namespace Client.Game.Items
{
    /// <summary>
    /// A game item of the item table: its slot, its rarity, the buff it gives (ticks of
    /// buffPeriod seconds, amount per tick up to buffMaxAmount) and the attribute values and
    /// modifiers it adds to its holder.
    /// </summary>
    public class ItemData : UnityEngine.Object
    {
        public SlotType slot;
        public Rarity rarity;
        public BuffType buff;
        public int buffTicks;
        public float buffPeriod;
        public float buffAmount;
        public float buffMaxAmount;
        public AttributeValue[] baseAttributeValues;
        public AttributeValue[] relativeModifiers;
        public AttributeValue[] absoluteModifiers;

        /// <summary>
        /// The item's base value of the attribute, 0 when it has none.
        /// </summary>
        public float GetBaseValue(AttributeType type)
        {
            if (baseAttributeValues != null)
            {
                foreach (AttributeValue value in baseAttributeValues)
                {
                    if (value.attributeType == type)
                    {
                        return value.value;
                    }
                }
            }

            return 0f;
        }
    }
}
