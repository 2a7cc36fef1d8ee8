// Stand-in for UnityEngine.Collider (Unity engine): a shape that physics queries could hit. Keeps its enabled
// state and physic material.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial sharedMaterial { get; set; }
    }
}
