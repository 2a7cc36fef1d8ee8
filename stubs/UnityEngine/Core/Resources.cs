// Stand-in for UnityEngine.Resources (Unity engine): no assets ship with this build, so every load finds
// nothing (null, or an empty array).
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}
