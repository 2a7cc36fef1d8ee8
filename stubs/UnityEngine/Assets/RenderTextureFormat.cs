// Stand-in for UnityEngine.RenderTextureFormat (Unity engine): pixel formats of a RenderTexture.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        Default = 7
    }
}
