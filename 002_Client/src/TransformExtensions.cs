/*
 * Gets a component of type T from a child found by name or by a path such as "A/B". A missing
 * child makes the call throw.
 */
using UnityEngine;

namespace Client
{
    public static class TransformExtensions
    {
        public static T Find<T>(this Transform transform, string name)
        {
            return transform.Find(name).GetComponent<T>();
        }
    }
}
