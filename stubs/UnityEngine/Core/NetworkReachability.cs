// Stand-in for UnityEngine.NetworkReachability (Unity engine): whether the device can reach a network.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }
}
