// Stand-in for UnityEngine.MeshRenderer (Unity engine): the renderer of a mesh; see Renderer.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
