/*
 * Weapon groupings for finishing animations, with Unique as the default zero value.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Client.Game
{
    public enum FinishingAnimWeapon
    {
        Unique,
        Rifle,
        Minigun,
        Pistol,
        Uzi
    }

}
