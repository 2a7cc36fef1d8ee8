// Stand-in for TMPro.TMP_TextUtilities (TextMesh Pro): hit tests against the laid-out characters of a
// text. Nothing is laid out or drawn here, so no position is over a link (-1).
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
