// Stand-in for UnityEngine.Component (Unity engine): something attached to a GameObject; reaches its
// GameObject, Transform, name and tag, and looks up the other components of its object.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;

        public GameObject gameObject
        {
            get { ThrowIfDestroyed(); return owner; }
            internal set { owner = value; }
        }

        internal GameObject Owner => owner;

        public Transform transform => gameObject.transform;

        internal override string GetObjectName() => gameObject.name;
        internal override void SetObjectName(string value) => gameObject.name = value;

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type) => gameObject.GetComponentsInChildren(type);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (this is Behaviour b)
            {
                b.SendDisable();
                b.SendDestroyMessage();
                if (b is MonoBehaviour mb) EngineLoop.ForgetBehaviour(mb);
            }
            owner?.RemoveComponent(this);
            isDestroyed = true;
        }
    }
}
