// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity engine): there are no scene files. LoadScene
// takes effect at the end of the current frame (or at the start of the next one when called between
// frames), as the engine's does: it destroys the objects that DontDestroyOnLoad did not keep, records the
// new active scene, restarts Time.timeSinceLevelLoad. A scene
// loaded by name has build index -1 (there are no build settings here).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static Scene active = new Scene("", 0);
        private static Scene? pending;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => pending = new Scene(sceneName, -1);

        public static void LoadScene(int sceneBuildIndex) => pending = new Scene("", sceneBuildIndex);

        internal static void ApplyPendingLoad()
        {
            if (!pending.HasValue) return;
            Scene scene = pending.Value;
            pending = null;
            EngineLoop.DestroySceneObjects();
            active = scene;
            Time.MarkLevelLoaded();
        }

        internal static void ResetState()
        {
            active = new Scene("", 0);
            pending = null;
        }
    }
}
