using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Shakes bushes as avatars move through them: AddEffect plays the bush's animation, at most
    /// once every MinInterval seconds for the same bush.
    /// </summary>
    internal class BushManager
    {
        private const float MinInterval = 0.3f;

        private readonly Dictionary<int, float> lastEffectTimes = new Dictionary<int, float>();

        internal void AddEffect(StealthAvatarZone zone)
        {
            if (zone == null)
            {
                return;
            }

            float last;
            if (lastEffectTimes.TryGetValue(zone.Id, out last) && Time.time - last < MinInterval)
            {
                return;
            }

            lastEffectTimes[zone.Id] = Time.time;
            Animation animation = zone.GetComponentInChildren<Animation>();
            if (animation != null)
            {
                animation.Play();
            }
        }
    }
}
