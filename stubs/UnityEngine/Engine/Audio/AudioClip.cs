// Stand-in for UnityEngine.AudioClip (Unity engine): a sound asset. No sounds ship here; a clip has a name.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
