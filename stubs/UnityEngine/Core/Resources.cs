// Stand-in for UnityEngine.Resources (Unity engine): no assets ship with this build, so every load finds
// nothing (null, or an empty array).
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => null;
        public static Object Load(string path, Type systemTypeInstance) => null;
        public static T Load<T>(string path) where T : Object => null;
        public static Object[] LoadAll(string path) => new Object[0];
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.MarkDone();
            return op;
        }
    }
}
