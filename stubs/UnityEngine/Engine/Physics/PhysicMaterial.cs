// Stand-in for UnityEngine.PhysicMaterial (Unity engine): a collider's surface; here only its name is kept.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }
}
