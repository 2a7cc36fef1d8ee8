/*
 * Item rarity tiers, with Common at 0 and Player as the last value.
 */
namespace Client.Game.Items
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary,
        Player
    }
}
