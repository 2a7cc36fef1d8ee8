/*
 * Enums describing a consumable: the effect it has, whether it triggers at its end or on a hit,
 * and whether it targets self, a point or a direction.
 */
using Client.Game.Attributes;
using Client.Game.Buffs;
using UnityEngine;

namespace Client.Game.Items
{
    public enum ConsumableEffect
    {
        Damage,
        Healing,
        Scanning,
        Mine,
        Turret,
        Gush,
        Puddle,
        Drone,
        Enable
    }

    public enum ConsumableEffectCondition
    {
        End,
        Hit
    }

    public enum ConsumableTarget
    {
        Self,
        Point,
        Direction
    }
}
