// Stand-in for UnityEngine.WheelCollider (Unity engine): a vehicle wheel. Nothing is simulated here: it keeps
// the motor and brake torque and steer angle set on it, and its world pose is its transform's.
namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }
    }
}
