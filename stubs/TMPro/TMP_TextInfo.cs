// Stand-in for TMPro.TMP_TextInfo (TextMesh Pro): what the text holds after parsing; here the link tags.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }
}
