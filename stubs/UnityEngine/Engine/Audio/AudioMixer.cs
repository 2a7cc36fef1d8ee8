// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine): a mixer asset with exposed float parameters.
// SetFloat keeps the value under its name; GetFloat reads it back (false for a name never set).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
