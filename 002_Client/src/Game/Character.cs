using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The character prefab's root component: the bones and sockets the avatar attaches its
    /// weapons and effects to, its audio sources, and the weapons it shows.
    /// </summary>
    public class Character : MonoBehaviour
    {
        public Transform head;
        public Transform center;
        public Transform weapon;
        public Transform effectTransform;
        public Transform weaponBagOnBackLeft;
        public Transform weaponBagOnBackRight;
        public GameObject boundingSphere;
        public AudioSource changeWeaponAudioSource;
        public AudioSource useConsumableAudioSource;
        [SerializeField] private Renderer[] bodyRenderers = new Renderer[0];
        [SerializeField] private Weapon weaponOnBackLeft;
        [SerializeField] private Weapon weaponOnBackRight;

        internal AvatarController avatar;
        internal EffectManager EffectManager;
        internal Weapon currentWeapon;
        internal Weapon secondaryWeapon;
        internal bool isPrimaryOnLeft = true;

        internal Weapon WeaponOnBackLeft { get { return weaponOnBackLeft; } }
        internal Weapon WeaponOnBackRight { get { return weaponOnBackRight; } }

        /// <summary>
        /// True while one of the body's renderers is shown.
        /// </summary>
        internal bool IsVisibleForCameras
        {
            get
            {
                foreach (Renderer r in bodyRenderers)
                {
                    if (r != null && r.enabled && r.gameObject.activeInHierarchy)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The materials of the body's renderers.
        /// </summary>
        internal Material[] materials
        {
            get
            {
                var list = new System.Collections.Generic.List<Material>();
                foreach (Renderer r in bodyRenderers)
                {
                    if (r != null)
                    {
                        list.AddRange(r.materials);
                    }
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// The melee swing's animation event: the blade strikes what the swing gathered.
        /// </summary>
        private void MeleeHit()
        {
            avatar.ProcessMeleeHit();
        }
    }
}
