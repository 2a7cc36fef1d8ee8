// Stand-in for UnityEngine.AsyncOperation (Unity engine): an operation that finishes later; a coroutine
// that yields it resumes once isDone.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool done;

        public virtual bool isDone => done;

        public virtual float progress => isDone ? 1f : 0f;

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        internal void MarkDone() => done = true;
    }
}
