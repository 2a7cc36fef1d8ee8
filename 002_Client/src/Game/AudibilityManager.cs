using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The noises the local player hears: steps, shots and stealth breaks of other avatars
    /// within hearing range. Each shows as a marker pointing at its source (angle, degrees around
    /// the local avatar) whose arc widens with the distance; it stays until endTime and fades
    /// out over the settings' hide time.
    /// </summary>
    internal class AudibilityManager
    {
        /// <summary>
        /// The upper four bits of a type are its marker group (steps, shots, stealth).
        /// </summary>
        internal enum NoiseType : byte
        {
            Run = 0x00,
            Crouch = 0x01,
            Shot = 0x10,
            Stealth = 0x20
        }

        internal struct Noise
        {
            public NoiseType type;
            public float angle;
            public float arcLength;
            public float endTime;
        }

        private const float NoiseTime = 0.5f;

        internal readonly List<Noise> noises = new List<Noise>();

        private readonly GameManager gameManager;

        internal AudibilityManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// How far a noise of the type is heard.
        /// </summary>
        internal static float HearingRange(NoiseType type)
        {
            switch (type)
            {
                case NoiseType.Shot:
                    return 40f;
                case NoiseType.Run:
                    return 15f;
                case NoiseType.Crouch:
                    return 6f;
                default:
                    return 20f;
            }
        }

        /// <summary>
        /// A noise at the position; the local player's own noises (isLocal) are not shown to it.
        /// </summary>
        internal void AddNoise(NoiseType type, Vector3 position, bool isLocal)
        {
            AvatarController listener = gameManager.AvatarManager.LocalAvatar;
            if (isLocal || listener == null)
            {
                return;
            }

            Vector3 offset = position - listener.character.transform.position;
            offset.y = 0f;
            float distance = offset.magnitude;
            float range = HearingRange(type);
            if (distance > range || distance < 0.01f)
            {
                return;
            }

            float minArc = Settings.Instance.audibilitySettings.minArcLength;
            float maxArc = Settings.Instance.audibilitySettings.maxArcLength;
            noises.Add(new Noise
            {
                type = type,
                angle = Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg,
                arcLength = Mathf.Lerp(minArc, maxArc, distance / range),
                endTime = Time.time + NoiseTime
            });
        }

        /// <summary>
        /// Drops the noises whose markers have faded out.
        /// </summary>
        internal void Update()
        {
            float hideTime = Settings.Instance.audibilitySettings.noiseMarkerHideTime;
            noises.RemoveAll(n => Time.time - n.endTime > hideTime);
        }
    }
}
