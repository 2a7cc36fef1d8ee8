// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine): a mixer asset with exposed float parameters.
// No sound plays here: SetFloat is taken and answers true (the parameter was set).
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public bool SetFloat(string name, float value) => true;
    }
}
