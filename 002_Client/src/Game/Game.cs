/*
 * Shared game types: an avatar-hit callback signature, a bit-flag set of input buttons, and a
 * two-word random generator state.
 */
using UnityEngine;
using Client.Game.Attributes;
using Client.Game.Buffs;
using System;

namespace Client.Game
{
    public delegate void LocalAvatarHit(int shooterAvatarId, int victimAvatarId, int weaponId, int damage, bool buffApplied);

    /// <summary>
    /// Each button is its own bit, so buttons combine; Fire | Move equals 9.
    /// </summary>
    [Flags]
    enum Buttons
    {
        None = 0,
        Fire = 1,
        Melee = 1 << 1,
        Seat = 1 << 2,
        Move = 1 << 3
    }

    public struct RNGState
    {
        public ulong s0;
        public ulong s1;
    }
}
