/*
 * Byte-sized identifiers for tunable player and weapon stats. Numbering starts at 1, so 0 matches
 * no member.
 */
namespace Client.Game.Attributes
{
    public enum AttributeType : byte
    {
        /// <summary>
        /// Later members count upward from 1. Inserting or reordering members shifts the values of
        /// every later one, which matters if these byte values are stored or sent.
        /// </summary>
        PlayerVelocity = 1,
        WeaponFireRate,
        WeaponSpread,
        WeaponBulletDamage,
        WeaponBulletsCountPerShot,
        WeaponAmmoInClip,
        WeaponBurstLength,
        WeaponBurstFireRate,
        WeaponReloadDuration,
        WeaponRecoil,
        WeaponRecoilReturn,
        WeaponRecoilMaxError,
        CriticalDamageChance,
        CriticalDamageModifier,
        CameraHeightOffset,
        ArmorAmount,
        ArmorPiercing,
        SoftLockDuration,
        WeaponRange,
        Weight,
        Strength,
        RelativeTakenExplosiveDamageBonus,
        RelativeTakenHealBonus,
        RelativeStealthDamageBonus,
        MaxHealth,
        MaxArmor,
        WeaponPreparationTime,
        WeaponDisarmamentTime,
        DecelerationInReadiness,
        WeaponReadinessDelay,
        Regeneration,
        Protection,
        ViewKickPitchMin,
        ViewKickPitchMax,
        ViewKickYawMin,
        ViewKickYawMax,
        ViewKickCenterSpeed,
        ViewKickReducedKickBullets,
        ViewKickReducedKickPercent,
        ViewKickMaxYaw,
        ViewKickMaxPitch,
        WeaponToShotTime,
        WeaponFromShotTime,
        ReloadAmmoAmount
    }
}
