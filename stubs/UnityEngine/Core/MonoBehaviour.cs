// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the base of scripts. The frame loop (EngineLoop)
// sends it its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...) found by
// reflection.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }
}
