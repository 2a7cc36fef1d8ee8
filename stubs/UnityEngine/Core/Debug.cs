// Stand-in for UnityEngine.Debug (Unity engine): writes log messages to the console and raises
// Application.logMessageReceived on the main thread (messages from other threads are handed on at the
// next frame), with (condition, stackTrace, LogType).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This is whichever thread first touches Debug, until EngineLoop.RunFrame or Reset marks
        /// the calling thread; Unity knows its own main thread.
        /// </summary>
        private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
        private static readonly ConcurrentQueue<(string, string, LogType)> fromOtherThreads = new ConcurrentQueue<(string, string, LogType)>();

        public static void Log(object message) => Write(LogType.Log, ToText(message), null);
        public static void LogWarning(object message) => Write(LogType.Warning, ToText(message), null);
        public static void LogError(object message) => Write(LogType.Error, ToText(message), null);

        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        private static string ToText(object message) => message == null ? "Null" : message.ToString();

        private static void Write(LogType type, string condition, string stackTrace)
        {
            if (stackTrace == null) stackTrace = new StackTrace(2, false).ToString();
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.WriteLine(prefix + condition);
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
                Application.RaiseLog(condition, stackTrace, type);
            else
                fromOtherThreads.Enqueue((condition, stackTrace, type));
        }

        internal static void MarkMainThread() => mainThreadId = Thread.CurrentThread.ManagedThreadId;

        internal static void FlushThreadedLogs()
        {
            while (fromOtherThreads.TryDequeue(out var entry))
                Application.RaiseLog(entry.Item1, entry.Item2, entry.Item3);
        }

        internal static void ResetState()
        {
            while (fromOtherThreads.TryDequeue(out _)) { }
        }
    }
}
