/*
 * Equipment slot kinds; None comes last, not at zero.
 */
namespace Client.Game.Items
{
    public enum EquipmentSlotType
    {
        PrimaryWeapon,
        MeleeWeapon,
        Drone,
        SecondaryWeapon,
        None
    }
}
