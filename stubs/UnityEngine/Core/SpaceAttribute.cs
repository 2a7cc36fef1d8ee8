// Stand-in for UnityEngine.SpaceAttribute (Unity engine): an editor gap above a field; nothing to do here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
    }
}
