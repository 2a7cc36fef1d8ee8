// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity engine): a pointer (touch or mouse)
// event: where it is, how far it moved since the last event, whether it is dragging, which button.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }
}
