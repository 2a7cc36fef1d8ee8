using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// Marks a collider that stands apart from the object it belongs to (a vehicle's body):
    /// hits on it count for parent.
    /// </summary>
    public class ColliderParent : MonoBehaviour
    {
        public GameObject parent;
    }
}
