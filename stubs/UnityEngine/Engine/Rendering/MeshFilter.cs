// Stand-in for UnityEngine.MeshFilter (Unity engine): the component that holds a mesh for a MeshRenderer. No
// meshes are loaded here, so it holds nothing.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
    }
}
