// Stand-in for UnityEngine.Resources (Unity engine): no assets ship with this build, so every load finds
// nothing (null), but what a test's own call to AddAssetForTest put under a path.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object asset) ? asset as T : null;

        /// <summary>Test-only: Load finds the object under the path, as if it shipped as an asset there.</summary>
        public static void AddAssetForTest(string path, Object asset) => assets[path] = asset;

        internal static void ResetState() => assets.Clear();
    }
}
