// Stand-in for TMPro.TMP_Text (TextMesh Pro): base of the TextMesh Pro texts. Keeps what is set on it and
// parses the <link="id">...</link> tags of its text into textInfo. There are no fonts here: the preferred
// size takes each character as half the font size wide and each line as the font size high.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);
        private static readonly Regex AnyTag = new Regex("<[^>]*>");

        private string value = "";
        private TMP_TextInfo info;

        public virtual string text
        {
            get { return value; }
            set { this.value = value ?? ""; info = null; }
        }

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; }

        public Vector4 margin { get; set; }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (info == null)
                {
                    info = new TMP_TextInfo();
                    MatchCollection links = LinkTag.Matches(value);
                    info.linkInfo = new TMP_LinkInfo[links.Count];
                    for (int i = 0; i < links.Count; i++)
                        info.linkInfo[i] = new TMP_LinkInfo { linkId = links[i].Groups[1].Value };
                }
                return info;
            }
        }

        /// <summary>Width and height the text needs (tags left out), plus the margins.</summary>
        public Vector2 GetPreferredValues()
        {
            string[] lines = AnyTag.Replace(value, "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
                if (line.Length > longest) longest = line.Length;
            float width = longest * fontSize * 0.5f + margin.x + margin.z;
            float height = lines.Length * fontSize + margin.y + margin.w;
            return new Vector2(width, height);
        }
    }
}
