// Stand-in for UnityEngine.Graphics (Unity engine): nothing renders here, so Blit copies nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }
}
