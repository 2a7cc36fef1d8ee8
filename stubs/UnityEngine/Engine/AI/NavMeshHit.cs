// Stand-in for UnityEngine.AI.NavMeshHit (Unity engine): the result of a navigation mesh query; here always
// the empty one, as there is no navigation mesh.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
    }
}
