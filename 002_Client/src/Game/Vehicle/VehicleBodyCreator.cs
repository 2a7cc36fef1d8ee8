using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// Makes the body of a vehicle part: Init adds an empty child object on the
    /// "VehicleBody" layer whose ColliderParent points at the root object. The body shows and
    /// hides with the vehicle.
    /// </summary>
    public class VehicleBodyCreator : MonoBehaviour
    {
        private GameObject body;

        internal void Init()
        {
            if (body != null)
            {
                return;
            }

            body = new GameObject(name + "Body");
            body.layer = LayerMask.NameToLayer("VehicleBody");
            body.transform.SetParent(transform, false);
            ColliderParent colliderParent = body.AddComponent<ColliderParent>();
            colliderParent.parent = transform.root.gameObject;
        }

        internal void SetActive(bool active)
        {
            if (body != null)
            {
                body.SetActive(active);
            }
        }
    }
}
