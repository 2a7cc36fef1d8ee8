// Stand-in for UnityEngine.AI.OffMeshLinkData (Unity engine): the off-mesh link an agent is crossing.
// Agents are never on one here, so it is the empty value.
namespace UnityEngine.AI
{
    public struct OffMeshLinkData
    {
        public Vector3 endPos { get; internal set; }
    }
}
