using System;
using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// Hands the collisions of its object's rigidbody to onCollision.
    /// </summary>
    public class CollisionDetector : MonoBehaviour
    {
        internal Action<Collision> onCollision;

        private void OnCollisionEnter(Collision collision)
        {
            if (onCollision != null)
            {
                onCollision(collision);
            }
        }
    }
}
