using Client.Game.Attributes;
using Client.Game.Buffs;

namespace Client.Game.Items
{
    /// <summary>
    /// What the game reads of an item beyond its slot and buff timing: the buff it gives, its
    /// rarity and the attribute values and modifiers it adds to its holder.
    /// </summary>
    public partial class ItemData
    {
        public BuffType buff;
        public Rarity rarity;
        public AttributeValue[] baseAttributeValues;
        public AttributeValue[] relativeModifiers;
        public AttributeValue[] absoluteModifiers;
    }
}
