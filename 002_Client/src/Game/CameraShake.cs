using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Shakes the game camera: Shake starts a shake of the given length (seconds) and strength;
    /// the camera controller reads the offset while it lasts.
    /// </summary>
    internal static class CameraShake
    {
        private static float endTime;
        private static float duration;
        private static float strength;

        internal static void Shake(float time, float amount)
        {
            duration = time;
            strength = amount;
            endTime = Time.time + time;
        }

        /// <summary>
        /// The offset for this frame, fading out to zero at the end of the shake.
        /// </summary>
        internal static Vector3 Offset
        {
            get
            {
                float left = endTime - Time.time;
                if (left <= 0f || duration <= 0f)
                {
                    return Vector3.zero;
                }

                return Random.insideUnitSphere * strength * (left / duration);
            }
        }
    }
}
