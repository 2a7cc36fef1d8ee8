// Stand-in for the Unity engine's player loop (no such class in the engine's API): runs one frame at a
// time as the engine does (Start, Update, coroutines, Invokes, LateUpdate, end-of-frame coroutines,
// pending destroys, pending scene load), then advances Time by FrameStep. Messages are private methods
// found by reflection; an exception in one is logged as LogType.Exception and the frame goes on.
// Reset() clears all engine state for tests; Quit/SetFocus/SetPause send the application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float DefaultFrameStep = 1f / 30f;

        internal const int PhaseOutside = -1;
        internal const int PhaseStart = 0;
        internal const int PhaseUpdate = 1;
        internal const int PhaseCoroutines = 2;
        internal const int PhaseInvokes = 3;
        internal const int PhaseLateUpdate = 4;
        internal const int PhaseEndOfFrame = 5;
        internal const int PhaseDestroy = 6;

        private class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float rate;
        }

        private class PendingDestroy
        {
            public Object target;
            public float due;
        }

        private static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();

        /// <summary>Seconds of game time that one frame advances (unscaled); Time.deltaTime is this times timeScale.</summary>
        public static float FrameStep { get; set; } = DefaultFrameStep;

        /// <summary>True once Quit (or Application.Quit) has been called, until Reset.</summary>
        public static bool HasQuit { get; private set; }

        internal static int Phase { get; private set; } = PhaseOutside;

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

            Phase = PhaseStart;
            foreach (Behaviour b in behaviours)
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                SendMessage(b, "Start");
            }

            Phase = PhaseUpdate;
            foreach (Behaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled)
                    SendMessage(b, "Update");

            Phase = PhaseCoroutines;
            RunCoroutines(PhaseCoroutines);

            Phase = PhaseInvokes;
            RunInvokes();

            Phase = PhaseLateUpdate;
            foreach (Behaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled)
                    SendMessage(b, "LateUpdate");

            Phase = PhaseEndOfFrame;
            RunCoroutines(PhaseEndOfFrame);

            Phase = PhaseDestroy;
            RunDestroys();
            SceneManagement.SceneManager.ApplyPendingLoad();

            Phase = PhaseOutside;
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
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Phase = PhaseOutside;
            FrameStep = DefaultFrameStep;
            HasQuit = false;
            Time.ResetClock();
            PlayerPrefs.ClearMemory();
            Application.ResetState();
            Debug.ResetState();
            Screen.ResetState();
            SceneManagement.SceneManager.ResetState();
        }

        /// <summary>Sends OnApplicationQuit to the live behaviours and saves PlayerPrefs, as the engine does on quit.</summary>
        public static void Quit()
        {
            foreach (Behaviour b in CollectBehaviours())
                if (b.awoken && !b.isDestroyed && b.gameObject.activeInHierarchy)
                    SendMessage(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            HasQuit = true;
        }

        /// <summary>Sends OnApplicationFocus(hasFocus) to the active, enabled behaviours.</summary>
        public static void SetFocus(bool hasFocus) => Broadcast("OnApplicationFocus", hasFocus);

        /// <summary>Sends OnApplicationPause(paused) to the active, enabled behaviours.</summary>
        public static void SetPause(bool paused) => Broadcast("OnApplicationPause", paused);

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
                object result = method.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
                    StartCoroutine(mb, routine);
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

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            if (c.Finished) coroutines.Remove(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Owner == owner && match(c))
                {
                    c.Finished = true;
                    coroutines.Remove(c);
                }
            }
        }

        internal static void ForgetBehaviour(MonoBehaviour owner)
        {
            StopCoroutines(owner, c => true);
            CancelInvokes(owner, null);
        }

        private static void RunCoroutines(int phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Finished) continue;
                if (c.Owner.isDestroyed || !c.Owner.gameObject.activeInHierarchy) continue;
                if (c.IsReady(phase)) c.Step();
            }
            coroutines.RemoveAll(c => c.Finished);
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = method, due = Time.time + time, rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            invokes.Exists(i => i.owner == (object)owner && (method == null || i.method == method));

        private static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.due > Time.time) continue;
                if (i.rate > 0f) i.due += i.rate;
                else invokes.Remove(i);
                if (i.owner.isDestroyed) { invokes.Remove(i); continue; }
                MethodInfo m = FindMessage(i.owner.GetType(), i.method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                    continue;
                }
                Call(i.owner, m, null);
            }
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
