// Stand-in for UnityEngine.RangeAttribute (Unity engine): an editor slider range for a field; not enforced.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
