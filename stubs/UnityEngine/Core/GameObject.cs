// Stand-in for UnityEngine.GameObject (Unity engine): a named object with an active state, tag, layer, a
// Transform in a hierarchy and a list of components. AddComponent wakes behaviours (Awake, then OnEnable)
// as the engine does; SetActive sends OnEnable/OnDisable down the hierarchy; Find searches live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> live = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();
        private bool activeSelfFlag = true;
        private string tagName = "Untagged";
        internal bool keptOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Transform t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            live.Add(this);
            foreach (Type type in components)
                if (type != typeof(Transform) && type != typeof(RectTransform))
                    AddComponent(type);
        }

        internal static List<GameObject> LiveSnapshot() => new List<GameObject>(live);

        internal static void ForgetAll() => live.Clear();

        internal List<Component> ComponentsSnapshot() => new List<Component>(components);

        public GameObject gameObject => this;

        public Transform transform { get { ThrowIfDestroyed(); return (Transform)components[0]; } }

        public string tag
        {
            // Any string is accepted as a tag here, and CompareTag only compares strings, whereas
            // Unity rejects tags that are not defined in the project.
            get { return tagName; }
            set { tagName = value; }
        }

        /// <summary>
        /// Any int is kept as the layer here, whereas Unity accepts only layers 0 to 31 and reports
        /// an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string tag) => tagName == tag;

        /// <summary>
        /// activeSelf, activeInHierarchy, tag and layer stay readable after destruction here
        /// (activeInHierarchy gives false), whereas Unity throws MissingReferenceException when a
        /// destroyed GameObject is used.
        /// </summary>
        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfFlag) return false;
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal void SetActiveRaw(bool value) => activeSelfFlag = value;

        public void SetActive(bool value)
        {
            ThrowIfDestroyed();
            if (activeSelfFlag == value) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            activeSelfFlag = value;
            if (!parentActive) return;
            if (value) WakeHierarchy();
            else SleepHierarchy();
        }

        /// <summary>Sends Awake (once) and OnEnable to the behaviours of every active object of this hierarchy.</summary>
        internal void WakeHierarchy()
        {
            if (isDestroyed || !activeInHierarchy) return;
            foreach (Component c in ComponentsSnapshot())
            {
                if (c is Behaviour b && !b.isDestroyed && activeInHierarchy)
                    b.WakeAndEnable();
            }
            foreach (Transform child in transform.ChildrenSnapshot())
                child.gameObject.WakeHierarchy();
        }

        /// <summary>Sends OnDisable to the enabled behaviours of this hierarchy.</summary>
        internal void SleepHierarchy()
        {
            foreach (Component c in ComponentsSnapshot())
            {
                if (c is Behaviour b && !b.isDestroyed)
                    b.SendDisable();
            }
            foreach (Transform child in transform.ChildrenSnapshot())
                if (child.gameObject.activeSelf)
                    child.gameObject.SleepHierarchy();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            ThrowIfDestroyed();
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent asking for invalid type " + componentType);

            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform))
                return transform is RectTransform rt ? rt : ReplaceTransformWithRect();

            // Only the first type of each RequireComponent is added here, whereas Unity adds every
            // type that the attribute names (up to three).
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour b && activeInHierarchy)
                b.WakeAndEnable();
            return component;
        }

        private RectTransform ReplaceTransformWithRect()
        {
            Transform old = transform;
            var rect = new RectTransform();
            rect.gameObject = this;
            rect.TakeOver(old);
            components[0] = rect;
            old.isDestroyed = true;
            return rect;
        }

        internal void RemoveComponent(Component c) => components.RemoveAll(x => ReferenceEquals(x, c));

        internal void AddClonedComponent(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) components[0] = t;
            else components.Add(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                Component c = GetComponent(type);
                if (c != null) return c;
            }
            foreach (Transform child in transform.ChildrenSnapshot())
            {
                Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (Component c in GetComponentsInChildren(typeof(T), includeInactive))
                list.Add((T)(object)c);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (includeInactive || activeInHierarchy)
                list.AddRange(GetComponents(type));
            foreach (Transform child in transform.ChildrenSnapshot())
                child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        // ---- finding ----

        /// <summary>Finds an active object by name, or by a path of names separated by '/' (a leading '/' means a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in live)
            {
                if (go.isDestroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!fromRoot || t.parent == null)) return go;
            }
            return null;
        }

        // ---- destroying ----

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (activeInHierarchy) SleepHierarchy();
            SendDestroyHierarchy();
            Transform t = transform;
            t.SetParentRaw(null);
            MarkDestroyed();
        }

        private void SendDestroyHierarchy()
        {
            foreach (Component c in ComponentsSnapshot())
                if (c is Behaviour b) b.SendDestroyMessage();
            foreach (Transform child in transform.ChildrenSnapshot())
                child.gameObject.SendDestroyHierarchy();
        }

        private void MarkDestroyed()
        {
            foreach (Transform child in transform.ChildrenSnapshot())
                child.gameObject.MarkDestroyed();
            foreach (Component c in components)
                c.isDestroyed = true;
            isDestroyed = true;
            live.RemoveAll(x => ReferenceEquals(x, this));
        }
    }
}
