// Stand-in for UnityEngine.Audio.AudioMixerGroup (Unity engine): a group of a mixer that sources send to.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
