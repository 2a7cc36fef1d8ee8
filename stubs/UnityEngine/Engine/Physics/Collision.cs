// Stand-in for UnityEngine.Collision (Unity engine): what a collision message reports. Physics does not
// run here, so the engine never sends one; it keeps the values it was made with.
namespace UnityEngine
{
    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
    }
}
