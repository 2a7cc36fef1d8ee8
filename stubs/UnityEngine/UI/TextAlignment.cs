// Stand-in for UnityEngine.TextAlignment (Unity engine): left, centre or right alignment of text lines.
namespace UnityEngine
{
    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
