using Client.Game.Attributes;

namespace Client.Game.Items
{
    /// <summary>
    /// A weapon item: its kind, fire mode, finishing animation and the stealth points its shots
    /// and reloads cost.
    /// </summary>
    public class WeaponItemData : ItemData
    {
        public WeaponType weaponType;
        public FireMode fireMode;
        public FinishingAnimWeapon finishingWeaponType;
        public float shotStealthPointDecrease;
        public float reloadStealthPointDecrease;

        /// <summary>
        /// The rounds a full clip holds: the weapon's base WeaponAmmoInClip value.
        /// </summary>
        public int GetAmmoInClip()
        {
            return (int)GetBaseValue(AttributeType.WeaponAmmoInClip);
        }
    }
}
