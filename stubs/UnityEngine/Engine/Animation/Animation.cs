// Stand-in for UnityEngine.Animation (Unity engine): the legacy clip player. Nothing plays here: Play
// takes the request and the animation ends at once (isPlaying stays false); Rewind puts the states back to
// the start. Each clip name has an AnimationState, made when first asked for, that keeps what is set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The default clip.</summary>
        public AnimationClip clip { get; set; }

        public bool isPlaying => false;

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out AnimationState state))
                {
                    state = new AnimationState(clip != null && clip.name == name ? clip : null);
                    states[name] = state;
                }
                return state;
            }
        }

        public bool Play() => clip != null && Play(clip.name);

        /// <summary>True when a clip of that name is known (only the default clip is: no clips are loaded).</summary>
        public bool Play(string animation) => clip != null && clip.name == animation;

        public bool IsPlaying(string name) => false;

        public void Stop()
        {
        }

        public void Rewind()
        {
            foreach (AnimationState state in states.Values)
                state.time = 0f;
        }
    }
}
