/*
 * Holds the inspector-set spawn points, back-bag pose, effect types and audio sources of one
 * weapon model, and switches its renderers on and off. Each sound method hands its AudioSource to
 * Play, which skips an unassigned source, so a sound left empty in the inspector stays silent.
 * Cancelling a reload stops the reload-start sound before the cancel sound plays.
 */
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// A weapon model in an avatar's hands or on its back: where its bullets and shells come
    /// from, the effects its shots emit and the sounds of shooting and reloading.
    /// </summary>
    public class Weapon : MonoBehaviour
    {
        public Transform bulletSpawn;
        public Transform bulletSpawn2;
        public Transform shellSpawn;
        public Vector3 backBagPositionOffset;
        public Vector3 backBagRotation;
        [SerializeField] internal EffectManager.EffectType muzzleEffect = EffectManager.EffectType.Muzzle;
        [SerializeField] internal EffectManager.EffectType shellEffect = EffectManager.EffectType.Shell;
        [SerializeField] internal EffectManager.EffectType tracerEffect = EffectManager.EffectType.Tracer;
        public AudioSource shotAudioSource;
        public AudioSource shotLoopAudioSource;
        public AudioSource reloadingStartAudioSource;
        public AudioSource reloadingFinishedAudioSource;
        public AudioSource cancelReloadingAudioSource;
        public AudioSource loadBulletsAudioSource;
        /// <summary>
        /// Starts as an empty array, so IsVisible and materials loop over nothing when no renderers
        /// are assigned; null entries are skipped in both.
        /// </summary>
        [SerializeField] private Renderer[] renderers = new Renderer[0];

        /// <summary>
        /// Starts true without touching the renderers; their enabled state changes only when
        /// IsVisible is set.
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// The item id of the weapon, set by the avatar manager when it hands the weapon out.
        /// </summary>
        internal int ItemId { get; set; }

        /// <summary>
        /// Shows or hides the weapon's renderers.
        /// </summary>
        internal bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                foreach (Renderer r in renderers)
                {
                    if (r != null)
                    {
                        r.enabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new array on each read. Reading Renderer.materials gives each renderer its own
        /// material instances, so changes to the returned materials affect only this weapon.
        /// </summary>
        internal Material[] materials
        {
            get
            {
                var list = new System.Collections.Generic.List<Material>();
                foreach (Renderer r in renderers)
                {
                    if (r != null)
                    {
                        list.AddRange(r.materials);
                    }
                }

                return list.ToArray();
            }
        }

        internal void PlayShot()
        {
            Play(shotAudioSource);
        }

        internal void PlayReloadingStart()
        {
            Play(reloadingStartAudioSource);
        }

        internal void StopReloadingStartSound()
        {
            if (reloadingStartAudioSource != null)
            {
                reloadingStartAudioSource.Stop();
            }
        }

        internal void PlayReloadingFinished()
        {
            Play(reloadingFinishedAudioSource);
        }

        internal void PlayCancelReloading()
        {
            // Stops the start sound first so that it does not keep playing under the cancel sound.
            StopReloadingStartSound();
            Play(cancelReloadingAudioSource);
        }

        internal void PlayLoadBulletsSound()
        {
            Play(loadBulletsAudioSource);
        }

        /// <summary>
        /// A null source is skipped, so a missing sound never throws.
        /// </summary>
        private static void Play(AudioSource source)
        {
            if (source != null)
            {
                source.Play();
            }
        }
    }
}
