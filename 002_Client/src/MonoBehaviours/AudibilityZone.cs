using System;
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A ground area that makes steps heard (gravel): an avatar whose
    /// character enters its trigger gets its kind, and loses it on leaving.
    /// </summary>
    public class AudibilityZone : MonoBehaviour
    {
        [Flags]
        public enum Kind
        {
            None = 0,
            Gravel = 1
        }

        [SerializeField] private Kind kind = Kind.Gravel;

        private void OnTriggerEnter(Collider other)
        {
            Character character = other.GetComponentInParent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.AddAudibilityZoneInfluence(kind);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Character character = other.GetComponentInParent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.RemoveAudibilityZoneInfluence(kind);
            }
        }
    }
}
