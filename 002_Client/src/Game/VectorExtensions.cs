using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Squared distances between points, for comparisons that need no square root.
    /// </summary>
    internal static class VectorExtensions
    {
        internal static float SqrDistance(this Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude;
        }

        internal static float SqrDistance(this Vector2 a, Vector2 b)
        {
            return (a - b).sqrMagnitude;
        }
    }
}
