// Stand-in for UnityEngine.Application (Unity engine): the app's data folder (persistentDataPath: the
// folder named by the environment variable UNITY_PERSISTENT_DATA_PATH, else a folder under the temp
// folder; made if missing), its log events, version and identifier (environment variables
// UNITY_APPLICATION_VERSION / UNITY_APPLICATION_IDENTIFIER, else defaults), network reachability (from the
// machine's network interfaces) and OpenURL (logged, nothing opened).
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string dataPath;

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                        path = Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
                    Directory.CreateDirectory(path);
                    dataPath = path;
                }
                return dataPath;
            }
        }

        public static string version => Setting("UNITY_APPLICATION_VERSION", "1.0");

        public static string identifier => Setting("UNITY_APPLICATION_IDENTIFIER", "com.example.client");

        public static bool isEditor => false;

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        private static string Setting(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void ResetState()
        {
            logMessageReceived = null;
            dataPath = null;
            targetFrameRate = -1;
        }
    }
}
