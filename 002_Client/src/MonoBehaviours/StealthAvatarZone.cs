using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A bush or tall grass: an avatar inside slows down; when enableInvisible is set it also
    /// hides the avatar from those outside. Id tells zones apart (the object's instance id).
    /// </summary>
    public class StealthAvatarZone : MonoBehaviour
    {
        public bool enableInvisible = true;

        internal int Id { get { return GetInstanceID(); } }

        private void OnTriggerEnter(Collider other)
        {
            Character character = other.GetComponentInParent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.AddStealthAvatarZoneInfluence(this, enableInvisible);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            Character character = other.GetComponentInParent<Character>();
            if (character != null && character.avatar != null)
            {
                character.avatar.RemoveStealthAvatarZoneInfluence(this, enableInvisible);
            }
        }
    }
}
