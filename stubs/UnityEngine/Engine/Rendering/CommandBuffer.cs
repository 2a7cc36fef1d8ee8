// Stand-in for UnityEngine.Rendering.CommandBuffer (Unity engine): a list of rendering commands. Nothing
// renders here, so the commands are taken and not run.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        public void Clear()
        {
        }

        public void SetRenderTarget(RenderTexture rt)
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public void Blit(Texture source, RenderTexture dest)
        {
        }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0)
        {
        }

        public void SetGlobalTexture(string name, RenderTexture value)
        {
        }
    }
}
