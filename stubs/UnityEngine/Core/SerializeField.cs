// Stand-in for UnityEngine.SerializeField (Unity engine): marks a private field the engine saves and
// copies (JsonUtility and Instantiate here read it).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
