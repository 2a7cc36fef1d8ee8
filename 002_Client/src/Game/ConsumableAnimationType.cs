/*
 * Animation kinds a consumable can use, with None at 0. Values follow declaration order, so
 * inserting a member renumbers the ones after it.
 */
using UnityEngine;
using Client.Game.Attributes;
using Client.Game.Buffs;

namespace Client.Game
{
    public enum ConsumableAnimationType
    {
        None,
        Grenade,
        Mine,
        Medkit,
        Rocket,
        Dash,
        Gush,
        Eathquake,
        Berserk,
        Invisibility,
        Turret,
        Boulder,
        Roll,
        Bow,
        DefenceMode,
        Shot
    }

}
