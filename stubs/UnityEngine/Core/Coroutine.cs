// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine. It runs at once to its first
// yield, then the frame loop resumes it when what it yielded is over: null (next frame), WaitForSeconds,
// WaitForEndOfFrame, another Coroutine, an AsyncOperation, or a nested IEnumerator (run inline, including
// CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object wait;
        private int waitFrame;
        private int waitPhase;
        private float waitUntilTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Routine { get; }
        internal bool Finished { get; set; }

        /// <summary>Moves the coroutine on to its next wait (or to its end).</summary>
        internal void Step()
        {
            while (!Finished)
            {
                if (stack.Count == 0) { Finished = true; return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finished = true;
                    return;
                }
                if (Finished) return;
                if (!moved) { stack.Pop(); continue; }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { stack.Push(nested); continue; }
                wait = yielded;
                waitFrame = Time.frameCount;
                waitPhase = EngineLoop.Phase;
                if (yielded is WaitForSeconds w) waitUntilTime = Time.time + w.seconds;
                return;
            }
        }

        /// <summary>Whether the wait is over in the given phase of the current frame.</summary>
        internal bool IsReady(int phase)
        {
            int frame = Time.frameCount;
            bool nextFrame = frame > waitFrame || waitPhase < 0;
            bool laterInFrame = frame > waitFrame || waitPhase < phase;
            if (wait is WaitForEndOfFrame) return phase == EngineLoop.PhaseEndOfFrame && laterInFrame;
            if (phase != EngineLoop.PhaseCoroutines) return false;
            if (wait is WaitForSeconds) return nextFrame && Time.time >= waitUntilTime;
            if (wait is Coroutine c) return c.Finished;
            if (wait is AsyncOperation op) return op.isDone;
            return nextFrame;
        }
    }
}
