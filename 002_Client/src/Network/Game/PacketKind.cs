/*
 * Numeric codes identifying packet types. Every value is set explicitly and the numbers leave
 * gaps, so codes cluster by topic rather than by position.
 */
namespace Client.Network.Game {
    public enum PacketKind {
        Init            = 1,
        GameState       = 2,
        ClientState     = 3,
        LootState       = 4,
        AvatarState     = 5,
        AvatarHit       = 6,
        DeathLog        = 7,
        GiveArmor       = 8,

        /// <summary>
        /// Vehicle packets start at 10, leaving 9 unused after GiveArmor at 8.
        /// </summary>
        VehicleState        = 10,
        VehicleHit          = 11,
        VehicleCollision    = 12,

        Equip           = 30,
        ItemPickUpRequest = 31,
        ItemDropRequest = 32,

        Medkit          = 40,
        Grenade         = 41,
        GrenadeInterruption = 42,
        Mine                = 43,
        MineExplosion       = 44,
        ApplyBuff           = 45,

        TurretHit           = 46,

        RemainingTime       = 51,
        StartMatch          = 52,

        /// <summary>
        /// Bot packets occupy 61 to 64, and the airdrop and finishing kinds follow directly at 65
        /// and 66.
        /// </summary>
        BotHit              = 61,
        RemoteBotHit        = 62,
        BotState            = 63,
        BotDeathLog         = 64,

        AirdropOpen         = 65,
        FinishingHit        = 66,

        ChestOpen           = 70,
        ChestDrop           = 71,

        /// <summary>
        /// Connection-level kinds sit apart from the rest: Sync 99, Ping 100, Pong 101 and Echo
        /// 200.
        /// </summary>
        Sync            = 99,
        Ping            = 100,
        Pong            = 101,
        Echo            = 200,
    }
}
