/*
 * Inventory slot categories, numbered 0 to 5 in declaration order.
 */
namespace Client.Game.Items
{
    public enum SlotType
    {
        Armor,
        PrimaryWeapon,
        Consumables,
        MeleeWeapon,
        PassiveConsumables,
        Drone
    }
}
