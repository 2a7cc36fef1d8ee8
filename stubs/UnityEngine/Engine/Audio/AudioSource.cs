// Stand-in for UnityEngine.AudioSource (Unity engine): no sound plays here. The source keeps what is set on
// it (clip, pitch, mixer group); Play and Stop are taken and isPlaying stays false.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => false;

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
