using UnityEngine.Audio;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The audio levels the game starts with, set on Main's master mixer: music and sound effects
    /// at full level (0 dB). Main calls Init on every frame of its Init state; the levels are set
    /// once, on the first call that finds the mixer.
    /// </summary>
    public static class AudioSettings
    {
        public const string MusicVolumeParameter = "MusicVolume";
        public const string EffectsVolumeParameter = "EffectsVolume";
        private const float fullVolume = 0f;

        private static bool initialized;

        public static void Init()
        {
            if (initialized)
                return;

            AudioMixer mixer = Main.MasterAudioMixer;
            if (mixer == null)
                return;

            mixer.SetFloat(MusicVolumeParameter, fullVolume);
            mixer.SetFloat(EffectsVolumeParameter, fullVolume);
            initialized = true;
        }
    }
}
