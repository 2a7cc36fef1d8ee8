// Stand-in for TMPro.TextAlignmentOptions (TextMesh Pro): horizontal alignment of a text.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right
    }
}
