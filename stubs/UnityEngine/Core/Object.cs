// Stand-in for UnityEngine.Object (Unity engine): base of every engine object. Keeps Unity's null rule
// (a destroyed object == null and tests false), names, instance ids, Destroy (deferred to the end of the
// frame), Instantiate (copies a GameObject with its children and components),
// DontDestroyOnLoad and FindObjectOfType over live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId = 1;

        private int instanceId;
        private string objectName = "";
        internal bool isDestroyed;

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName() { ThrowIfDestroyed(); return objectName; }
        internal virtual void SetObjectName(string value) { ThrowIfDestroyed(); objectName = value ?? ""; }

        public int GetInstanceID() => instanceId;

        internal void ThrowIfDestroyed()
        {
            if (isDestroyed)
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => instanceId;

        private static bool IsNull(Object o) => (object)o == null || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- destroying ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>Destroys at once: the GameObject variant sends OnDisable and OnDestroy first.</summary>
        internal virtual void DestroyNow()
        {
            isDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)InstantiateCore(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)InstantiateCore(original, null, true, position, rotation);

        private static Object InstantiateCore(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // Any object other than a GameObject or a component is copied here with
                // MemberwiseClone. Every field is copied, saved or not, and reference-type fields
                // are shared with the original. Unity instead copies such an object through its
                // serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = nextInstanceId++;
                copy.objectName = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = ObjectCloner.CloneHierarchy(sourceObject, map);
            clone.name = sourceObject.name + "(Clone)";
            Transform t = clone.transform;
            if (position.HasValue)
            {
                if (parent != null) t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && !worldStays)
            {
                t.SetParent(parent, false);
                if (t is RectTransform rect && sourceObject.transform is RectTransform sourceRect)
                    rect.anchoredPosition = sourceRect.anchoredPosition;
            }
            else
            {
                t.position = sourceObject.transform.position;
                t.rotation = sourceObject.transform.rotation;
                if (parent != null) t.SetParent(parent, true);
            }
            clone.WakeHierarchy();
            return map[original];
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EnumerateLive(type))
                return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EnumerateLive(typeof(T)))
                list.Add((T)o);
            return list.ToArray();
        }

        private static IEnumerable<Object> EnumerateLive(Type type)
        {
            foreach (GameObject go in GameObject.LiveSnapshot())
            {
                if (go.isDestroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.ComponentsSnapshot())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
