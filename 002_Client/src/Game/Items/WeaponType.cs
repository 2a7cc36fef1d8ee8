/*
 * Weapon categories, from Machete at 0 to DoubleGun at 5.
 */
namespace Client.Game.Items
{
    public enum WeaponType
    {
        Machete,
        Pistol,
        Rifle,
        SniperRifle,
        Minigun,
        DoubleGun
    }
}
