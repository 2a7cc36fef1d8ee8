/*
 * Shared fixed-size arrays for up to 100 raycast hits and 20 colliders, created once for reuse.
 */
using UnityEngine;

namespace Client
{
    static class PhysicsUtility
    {
        internal static readonly RaycastHit[] raycastHitBuffer = new RaycastHit[100];
        internal static readonly Collider[] castColliderBuffer = new Collider[20];
    }
}
