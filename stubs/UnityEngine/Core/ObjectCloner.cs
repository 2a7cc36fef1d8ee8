// Part of the Unity engine stand-in (no such class in the engine's API): the copy that Instantiate makes.
// A GameObject is copied with its children and components; component fields are copied as the engine
// copies serialized data (project classes: their saved fields; the stand-in's own engine classes: all
// their fields), and references to objects inside the copied hierarchy point to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        /// <summary>
        /// At this depth CloneValue stops copying and returns the source's own reference, so the
        /// source and the copy share everything below that point. Unity's serializer also stops at
        /// a depth of 10, but it does not leave the two sharing an object.
        /// </summary>
        private const int MaxDepth = 10;

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneObjects(source, null, map, pairs);
            foreach (var (from, to) in pairs)
                CopyFields(from, to, from.GetType(), map, 0);
            return clone;
        }

        private static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            bool rect = source.transform is RectTransform;
            var clone = rect ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            clone.SetActiveRaw(source.activeSelf);
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            clone.transform.CopyLocalValues(source.transform);
            map[source.transform] = clone.transform;
            if (parent != null) clone.transform.SetParentRaw(parent);

            foreach (Component c in source.ComponentsSnapshot())
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.AddClonedComponent(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.ChildrenSnapshot())
                CloneObjects(child.gameObject, clone.transform, map, pairs);
            return clone;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; !SerializedFields.IsEngineBase(t); t = t.BaseType)
            {
                bool engineSide = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineSide ? f.IsLiteral : !SerializedFields.IsSerialized(f)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
                }
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the copy. Unity's serializer has no null for fields of
            // [Serializable] classes and gives such a field a new default instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string || value is Delegate || depth >= MaxDepth) return value;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IDictionary dictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dictionary)
                    copy[e.Key] = CloneValue(e.Value, map, depth + 1);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    copy.Add(CloneValue(item, map, depth + 1));
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, copy, t, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
