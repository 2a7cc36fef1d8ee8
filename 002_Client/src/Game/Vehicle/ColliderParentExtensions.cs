using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// The object a collider's hits count for: the parent its ColliderParent names, else its own.
    /// </summary>
    public static class ColliderParentExtensions
    {
        public static GameObject GetColliderParent(this Collider collider)
        {
            ColliderParent parent = collider.GetComponent<ColliderParent>();
            return parent != null && parent.parent != null ? parent.parent : collider.gameObject;
        }
    }
}
