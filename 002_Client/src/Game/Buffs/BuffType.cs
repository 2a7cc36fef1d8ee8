/*
 * Byte-sized buff identifiers. None is 0, and the trailing Count is 16, the number of members
 * before it.
 */
using Client.Utils;

namespace Client.Game.Buffs
{
    public enum BuffType : byte
    {
        None,
        Bleed,
        Injury,
        Stun,
        Shield,
        Invisibility,
        Berserk,
        Slow,
        Speed,
        Bloodthirst,
        DefenceMode,
        Burn,
        Drone,
        KneeStateRegen,
        FinishingAdrenaline,
        DamageReduction,
        Count
    }
}
