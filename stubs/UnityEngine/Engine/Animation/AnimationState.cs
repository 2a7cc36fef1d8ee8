// Stand-in for UnityEngine.AnimationState (Unity engine): the play state of one clip of an Animation. It
// keeps the speed, time and normalized time set on it (normalized time is time over the clip's length).
namespace UnityEngine
{
    public class AnimationState
    {
        private readonly AnimationClip clip;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
        }

        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length => clip != null ? clip.length : 0f;

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }
}
