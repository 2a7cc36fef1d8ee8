using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.Game
{
    /// <summary>
    /// An on-screen stick: pressing sets its origin, dragging moves the knob up to maxDistance
    /// pixels away; Horizontal and Vertical are the knob's offset over maxDistance (from -1 to
    /// 1), zero inside the dead zone. isToggled keeps the stick pushed forward (sprint).
    /// </summary>
    public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public float maxDistance = 100f;
        public float deadZone = 0.1f;
        internal bool isToggled;

        private Vector2 origin;
        private Vector2 offset;
        private Vector2 lastDragPosition;

        internal bool Pressed { get; private set; }
        internal Vector2 LastPressPos { get; private set; }

        /// <summary>
        /// How far the pointer moved since the last drag event, in pixels.
        /// </summary>
        internal Vector2 DirectionDelta { get; private set; }

        internal float Horizontal { get { return Axis.x; } }
        internal float Vertical { get { return isToggled && !Pressed ? 1f : Axis.y; } }
        internal float Magnitude { get { return new Vector2(Horizontal, Vertical).magnitude; } }

        private Vector2 Axis
        {
            get
            {
                Vector2 axis = maxDistance > 0f ? offset / maxDistance : Vector2.zero;
                return axis.magnitude < deadZone ? Vector2.zero : axis;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Pressed = true;
            origin = eventData.position;
            lastDragPosition = eventData.position;
            LastPressPos = eventData.position;
            offset = Vector2.zero;
            DirectionDelta = Vector2.zero;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!Pressed)
            {
                return;
            }

            DirectionDelta = eventData.position - lastDragPosition;
            lastDragPosition = eventData.position;
            offset = Vector2.ClampMagnitude(eventData.position - origin, maxDistance);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Reset(false);
        }

        /// <summary>
        /// Lets the stick go; keepToggle keeps the sprint toggle as it is.
        /// </summary>
        internal void Reset(bool keepToggle)
        {
            Pressed = false;
            offset = Vector2.zero;
            DirectionDelta = Vector2.zero;
            if (!keepToggle)
            {
                isToggled = false;
            }
        }
    }
}
