// Stand-in for UnityEngine.TextureFormat (Unity engine): pixel formats of a Texture2D.
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }
}
