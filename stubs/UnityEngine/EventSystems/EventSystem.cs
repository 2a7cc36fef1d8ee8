// Stand-in for UnityEngine.EventSystems.EventSystem (Unity engine): the scene's event system; the last
// one enabled is `current`.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}
