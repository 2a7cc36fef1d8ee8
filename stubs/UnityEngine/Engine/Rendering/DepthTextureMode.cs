// Stand-in for UnityEngine.DepthTextureMode (Unity engine): which depth textures a camera would render.
namespace UnityEngine
{
    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0
    }
}
