using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// An axle of a vehicle: its two wheel colliders, the meshes that follow them, and whether
    /// it steers and whether the motor drives it.
    /// </summary>
    public class VehicleWheelPair : MonoBehaviour
    {
        public WheelCollider leftWheel;
        public WheelCollider rightWheel;
        public GameObject leftWheelMesh;
        public GameObject rightWheelMesh;
        public bool motor;
        public bool steering;
    }
}
