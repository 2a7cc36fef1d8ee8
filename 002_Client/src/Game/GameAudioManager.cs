/*
 * Builds a clip name for each game event and plays it through a cache that loads from Resources
 * under Audio/Game. A sound at a point gets its own short-lived object there. The local player's
 * death, pickups and the match result share one music source, so each replaces the one before. The
 * constructor creates the root object before the sources that are added to it, and the two zone
 * sources get their clips up front.
 */
using System.Collections.Generic;
using Client.Game.Zone;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The game's sounds that no single object owns: deaths, heals, hits by surface, pickups,
    /// explosions, the match result and the zone's alarms. Its sources live on one object of the
    /// scene ("GameAudio"); the clips load from Resources/Audio/Game. zoneInfo is the last zone
    /// that ZoneInfoProcessor handed it; no sound reads it.
    /// </summary>
    internal class GameAudioManager
    {
        private const string ClipsPath = "Audio/Game/";
        /// <summary>
        /// Seconds before the object of a sound at a point is destroyed; a clip longer than this is
        /// cut off.
        /// </summary>
        private const float SoundLifetime = 3f;

        internal readonly AudioSource newZoneAudioSource;
        internal readonly AudioSource zoneMoveStartAudioSource;
        internal ZoneInfo zoneInfo;

        private readonly GameObject root;
        private readonly AudioSource musicSource;
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        internal GameAudioManager()
        {
            // Made first, since CreateSource and the music source add their components to this
            // object.
            root = new GameObject("GameAudio");
            newZoneAudioSource = CreateSource("Zone/NewZone");
            zoneMoveStartAudioSource = CreateSource("Zone/ZoneMoveStart");
            musicSource = root.AddComponent<AudioSource>();
        }

        internal void PlayHitSound(string surface, Vector3 position, bool isBow)
        {
            // A bow hit ignores the surface, and a null or empty surface falls back to Default; a
            // surface "Metal" plays Audio/Game/Hits/Metal.
            PlayAt(isBow ? "Hits/Bow" : "Hits/" + (string.IsNullOrEmpty(surface) ? "Default" : surface), position);
        }

        internal void PlayHealSound(Vector3 position, CharacterType characterType)
        {
            PlayAt("Heal/" + characterType, position);
        }

        internal void PlayEnemyDeathSound(Vector3 position, CharacterType characterType)
        {
            PlayAt("Death/" + characterType, position);
        }

        internal void PlayLocalPlayerDeathSound(CharacterType characterType)
        {
            // The type's name is appended straight to "Local", with no slash between them.
            PlayMusic("Death/Local" + characterType);
        }

        internal void PlayItemPickup(int itemId)
        {
            ItemSettings.ItemInfo[] items = Settings.Instance.itemSettings.Items;
            // An id outside the item table, or an item without data, falls back to the Default
            // pickup clip.
            string slot = itemId >= 0 && itemId < items.Length && items[itemId].data != null
                ? items[itemId].data.slot.ToString()
                : "Default";
            PlayMusic("Pickup/" + slot);
        }

        internal void PlayVehicleExplosion(Vector3 position)
        {
            PlayAt("Vehicle/Explosion", position);
        }

        internal void PlayWin()
        {
            PlayMusic("Result/Win");
        }

        internal void PlayLose()
        {
            PlayMusic("Result/Lose");
        }

        private AudioSource CreateSource(string clipName)
        {
            AudioSource source = root.AddComponent<AudioSource>();
            source.clip = Clip(clipName);
            return source;
        }

        private void PlayMusic(string clipName)
        {
            // The shared source's clip is replaced even when the new clip is missing; in that case
            // nothing is played.
            musicSource.clip = Clip(clipName);
            if (musicSource.clip != null)
            {
                musicSource.Play();
            }
        }

        private void PlayAt(string clipName, Vector3 position)
        {
            AudioClip clip = Clip(clipName);
            if (clip != null)
            {
                // Each sound gets its own object at the point, so several sounds can overlap.
                var sound = new GameObject(clipName);
                sound.transform.position = position;
                AudioSource source = sound.AddComponent<AudioSource>();
                source.clip = clip;
                source.Play();
                Object.Destroy(sound, SoundLifetime);
            }
        }

        private AudioClip Clip(string clipName)
        {
            AudioClip clip;
            if (!clips.TryGetValue(clipName, out clip))
            {
                clip = Resources.Load<AudioClip>(ClipsPath + clipName);
                // A missing clip is cached as null too, so Resources.Load runs only once for each
                // name.
                clips[clipName] = clip;
            }

            return clip;
        }
    }
}
