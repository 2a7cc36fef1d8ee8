using UnityEngine;

namespace Client
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// The component T of the child at path (as Transform.Find reads it), or null when there
        /// is no such child or it has no such component.
        /// </summary>
        public static T FindChildComponent<T>(this Component component, string path)
        {
            Transform child = component.transform.Find(path);
            return child == null ? default(T) : child.GetComponent<T>();
        }

        public static T FindChildComponent<T>(this GameObject gameObject, string path)
        {
            return gameObject.transform.FindChildComponent<T>(path);
        }
    }
}
