using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// Makes the hit body of a vehicle part: Init copies its object, without its components'
    /// behaviour, into a separate object on the "VehicleBody" layer whose ColliderParent points
    /// back at the vehicle, so shots at the body hit the vehicle. The body shows and hides with
    /// the vehicle.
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
