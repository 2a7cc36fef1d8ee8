// Stand-in for UnityEngine.Touch (Unity engine): one finger on the screen (there are none here).
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}
