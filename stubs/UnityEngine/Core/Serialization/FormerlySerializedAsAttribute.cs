// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (Unity engine): names the old name
// of a saved field (scene data). Project files import its namespace; nothing here uses it.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
