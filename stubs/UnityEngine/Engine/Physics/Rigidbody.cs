// Stand-in for UnityEngine.Rigidbody (Unity engine): a body that physics would move. Nothing is simulated;
// it keeps what it is told: velocity, kinematic flag, centre of mass. AddForce (an impulse) changes the
// velocity; rotation is the transform's.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public Vector3 centerOfMass { get; set; }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>Only impulses are given here: the velocity changes by the force over the mass (the engine's default, 1).</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            velocity += force;
        }
    }
}
