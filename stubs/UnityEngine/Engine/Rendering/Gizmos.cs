// Stand-in for UnityEngine.Gizmos (Unity engine): editor drawing aids; nothing is drawn here. The colour is kept.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
