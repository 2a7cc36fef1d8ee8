// Stand-in for UnityEngine.CharacterController (Unity engine): moves its transform by what it is told.
// There is no ground to touch here, so isGrounded stays false; SimpleMove moves along the ground plane by
// speed times the frame's delta time, as the engine's does (its y part is ignored).
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public bool isGrounded => false;

        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }

        public bool SimpleMove(Vector3 speed)
        {
            speed.y = 0f;
            Move(speed * Time.deltaTime);
            return isGrounded;
        }
    }
}
