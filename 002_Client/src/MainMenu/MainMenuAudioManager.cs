using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// The menu's sound effects, played through one audio source.
    /// </summary>
    internal class MainMenuAudioManager
    {
        private const string matchFoundClipPath = "Sounds/MainMenu/MatchFound";

        private readonly AudioSource audioSource;
        private readonly AudioClip matchFoundClip;

        internal MainMenuAudioManager()
        {
            var audioObject = new GameObject("MainMenuAudio");
            audioSource = audioObject.AddComponent<AudioSource>();
            matchFoundClip = Resources.Load<AudioClip>(matchFoundClipPath);
        }

        internal void PlayMatchFound()
        {
            // No clip ships with the build; the request is only logged then.
            if (matchFoundClip == null)
            {
                Debug.LogWarning("Sound not found: " + matchFoundClipPath);
                return;
            }
            audioSource.clip = matchFoundClip;
            audioSource.Play();
        }
    }
}
