// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): no navigation mesh is baked here, so the agent is
// never on it or on an off-mesh link, finds no path and is not steered. It keeps what is set on it (speed,
// acceleration, stop flag, update flags, velocity, destination). Move moves the transform; the
// path end is the destination once one is asked for, else where the agent stands.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private bool hasDestination;
        private Vector3 destinationPoint;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float baseOffset { get; set; }
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public Vector3 velocity { get; set; }

        public bool isOnNavMesh => false;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default(OffMeshLinkData);

        public Vector3 nextPosition
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Vector3 destination
        {
            get { return hasDestination ? destinationPoint : transform.position; }
            set { SetDestination(value); }
        }

        public Vector3 pathEndPosition => destination;

        /// <summary>Keeps the destination; answers false, as no path can be asked for without a navigation mesh.</summary>
        public bool SetDestination(Vector3 target)
        {
            destinationPoint = target;
            hasDestination = true;
            return false;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => false;

        public bool SetPath(NavMeshPath path) => false;

        public void ResetPath()
        {
            hasDestination = false;
        }

        public void Move(Vector3 offset)
        {
            transform.position += offset;
        }

        public void CompleteOffMeshLink()
        {
        }
    }
}
