// Stand-in for UnityEngine.HideInInspector (Unity engine): an editor hint; nothing to do here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
