// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): there are no scene files. LoadScene
// takes effect at the end of the current frame (or at the start of the next one when called between
// frames), as the engine's does: it destroys the objects that DontDestroyOnLoad did not keep and restarts
// Time.timeSinceLevelLoad.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static bool loadPending;

        public static void LoadScene(string sceneName) => loadPending = true;

        internal static void ApplyPendingLoad()
        {
            if (!loadPending) return;
            loadPending = false;
            EngineLoop.DestroySceneObjects();
            Time.MarkLevelLoaded();
        }

        internal static void ResetState()
        {
            loadPending = false;
        }
    }
}
