/*
 * Damage sources carry explicit negative codes, from -1 for Zone down to -7 for Disconnect.
 */
namespace Client.Network.Game {
    public enum DamageSource {
        Zone            = -1,
        Height          = -2,
        Vehicle         = -3,
        VehicleExplosion = -4,
        Airdrop         = -5,
        Finishing       = -6,
        Disconnect      = -7
    }
}
