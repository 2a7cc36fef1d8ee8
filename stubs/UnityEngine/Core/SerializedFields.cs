// Part of the Unity engine stand-in (no such class in the engine's API): the engine's rule for which fields
// it saves and copies: instance fields that are public or marked [SerializeField], not [NonSerialized],
// not readonly, of a type the engine can save (primitives, enums, strings, engine objects, engine value
// types, [Serializable] classes and structs, and one-level arrays and List<T> of those).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Assembly CoreLibrary = typeof(object).Assembly;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static bool IsEngineBase(Type t) =>
            t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        /// <summary>The saved fields of a type, from its own fields up to (not including) the engine's base classes.</summary>
        internal static List<FieldInfo> Of(Type type)
        {
            var list = new List<FieldInfo>();
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) list.Add(f);
            return list;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray)
                return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.Assembly == CoreLibrary || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType && t.Assembly == EngineAssembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
