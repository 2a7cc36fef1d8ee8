// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): the renderer of a skinned mesh; see Renderer.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
    }
}
