// Stand-in for UnityEngine.UnityException (Unity engine): the engine's own error, e.g. a child index out of bounds.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
