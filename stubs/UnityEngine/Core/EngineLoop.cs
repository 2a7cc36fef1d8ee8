// Stand-in for the Unity engine's player loop (no such class in the engine's API): runs one frame at a
// time as the engine does (Start, Update, LateUpdate, pending destroys, pending scene load), then advances
// Time by FrameStep. Messages are private methods found by reflection; an exception in one is logged as
// LogType.Exception and the frame goes on.
// Reset() clears all engine state for tests; Quit/SetFocus send the application messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float DefaultFrameStep = 1f / 30f;

        private class PendingDestroy
        {
            public Object target;
            public float due;
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();

        /// <summary>Seconds of game time that one frame advances; Time.deltaTime is this.</summary>
        public static float FrameStep { get; set; } = DefaultFrameStep;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                RunFrame();
        }

        public static void RunFrame()
        {
            Debug.MarkMainThread();
            Debug.FlushThreadedLogs();
            SceneManagement.SceneManager.ApplyPendingLoad();

            List<Behaviour> behaviours = CollectBehaviours();

            foreach (Behaviour b in behaviours)
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                SendMessage(b, "Start");
            }

            foreach (Behaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled)
                    SendMessage(b, "Update");

            foreach (Behaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled)
                    SendMessage(b, "LateUpdate");

            RunDestroys();
            SceneManagement.SceneManager.ApplyPendingLoad();

            Time.Advance(FrameStep);
        }

        /// <summary>Destroys every live object (sending OnDisable/OnDestroy) and clears all engine state.</summary>
        public static void Reset()
        {
            Debug.MarkMainThread();
            foreach (GameObject go in GameObject.LiveSnapshot())
                if (!go.isDestroyed && go.transform.parent == null)
                    go.DestroyNow();
            GameObject.ForgetAll();
            destroys.Clear();
            FrameStep = DefaultFrameStep;
            Time.ResetClock();
            PlayerPrefs.ClearMemory();
            Application.ResetState();
            Debug.ResetState();
            Screen.ResetState();
            SceneManagement.SceneManager.ResetState();
            Resources.ResetState();
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.ResetState();
        }

        /// <summary>Sends OnApplicationQuit to the live behaviours and saves PlayerPrefs, as the engine does on quit.</summary>
        public static void Quit()
        {
            foreach (Behaviour b in CollectBehaviours())
                if (b.awoken && !b.isDestroyed && b.gameObject.activeInHierarchy)
                    SendMessage(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Sends OnApplicationFocus(hasFocus) to the active, enabled behaviours.</summary>
        public static void SetFocus(bool hasFocus) => Broadcast("OnApplicationFocus", hasFocus);

        private static void Broadcast(string message, bool value)
        {
            foreach (Behaviour b in CollectBehaviours())
                if (b.awoken && b.isActiveAndEnabled)
                    SendMessage(b, message, value);
        }

        private static List<Behaviour> CollectBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in GameObject.LiveSnapshot())
                foreach (Component c in go.ComponentsSnapshot())
                    if (c is Behaviour b && !b.isDestroyed)
                        list.Add(b);
            return list;
        }

        // ---- messages ----

        internal static void SendMessage(Behaviour target, string message) => Call(target, FindMessage(target.GetType(), message, 0), null);

        internal static void SendMessage(Behaviour target, string message, bool value) =>
            Call(target, FindMessage(target.GetType(), message, 1), new object[] { value });

        private static void Call(Behaviour target, MethodInfo method, object[] args)
        {
            if (method == null || target.isDestroyed) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (messageCache.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            messageCache[key] = found;
            return found;
        }

        // ---- destroys ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            destroys.Add(new PendingDestroy { target = target, due = Time.time + Math.Max(0f, delay) });
        }

        private static void RunDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                List<PendingDestroy> due = destroys.FindAll(d => d.due <= Time.time);
                if (due.Count == 0) return;
                foreach (PendingDestroy d in due)
                {
                    destroys.Remove(d);
                    if (!d.target.isDestroyed) d.target.DestroyNow();
                }
            }
        }

        /// <summary>Destroys at once every live root object that DontDestroyOnLoad did not keep (a scene load).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in GameObject.LiveSnapshot())
                if (!go.isDestroyed && go.transform.parent == null && !go.keptOnLoad)
                    go.DestroyNow();
        }
    }
}
