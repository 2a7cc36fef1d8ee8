// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity engine): a pointer (touch or mouse)
// event: where it is, how far it moved since the last event, whether it is dragging.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
    }
}
