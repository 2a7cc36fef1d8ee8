/*
 * Callback signature taking a chest's rarity and a flag saying whether the result is bad.
 */
using Client.Game.Items;

namespace Client.Game.Chest
{
    public delegate void OpenChestAction(Rarity rarity, bool isBad);
}
