// Stand-in for TMPro.TMP_LinkInfo (TextMesh Pro): one <link="id">text</link> tag of a text.
namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID() => linkId ?? string.Empty;
    }
}
