// Stand-in for UnityEngine.Touch (Unity engine): one finger on the screen (there are none here).
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }
}
