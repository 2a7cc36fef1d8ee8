// Stand-in for UnityEngine.AI.NavMeshPath (Unity engine): a path over the navigation mesh. There is no
// navigation mesh here, so no path is ever filled in.
namespace UnityEngine.AI
{
    public class NavMeshPath
    {
    }
}
