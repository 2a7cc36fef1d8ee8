// Stand-in for UnityEngine.Component (Unity engine): something attached to a GameObject; reaches its
// GameObject, Transform and name, compares its tag, and looks up the other components of its object.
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

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (this is Behaviour b)
            {
                b.SendDisable();
                b.SendDestroyMessage();
            }
            owner?.RemoveComponent(this);
            isDestroyed = true;
        }
    }
}
