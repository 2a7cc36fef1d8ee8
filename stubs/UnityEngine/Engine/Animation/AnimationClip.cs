// Stand-in for UnityEngine.AnimationClip (Unity engine): a named clip and its length in seconds. No clips
// ship here, so a clip is one that code made.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
