using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The aim laser of the local avatar: the point its weapon's ray hits, or the end of the
    /// weapon's range.
    /// </summary>
    internal class Laser
    {
        internal Vector3 TargetPoint { get; private set; }

        /// <summary>
        /// Casts the laser from origin along direction up to range.
        /// </summary>
        internal void Update(Vector3 origin, Vector3 direction, float range)
        {
            RaycastHit hit;
            TargetPoint = Physics.Raycast(origin, direction, out hit, range, AvatarController.hitMask)
                ? hit.point
                : origin + direction.normalized * range;
        }
    }
}
