// Stand-in for TMPro.FontStyles (TextMesh Pro): style bit flags of a text.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
    }
}
