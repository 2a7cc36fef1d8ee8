// Stand-in for UnityEngine.CollisionFlags (Unity engine): which sides of a CharacterController touched
// something during a Move.
namespace UnityEngine
{
    [System.Flags]
    public enum CollisionFlags
    {
        None = 0
    }
}
