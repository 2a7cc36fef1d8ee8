using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.Game.HUD
{
    /// <summary>
    /// Touch handler of a consumable or skill button: reports press, drag, release and hold to
    /// the callbacks that Consumables sets. A press that the press callback rejects is ignored
    /// until the next press; a drag further than maxDistance from the press point drops the press.
    /// While pressed, Direction and Magnitude tell where the drag stands from the press point
    /// (Magnitude 1 at maxDistance) and DirectionDelta how far it moved in the last frame.
    /// </summary>
    internal class Handler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// How far, in screen units, a drag may go from the press point before the press is dropped.
        /// </summary>
        public float maxDistance = 100f;

        /// <summary>
        /// Seconds a press must be held, without being dropped, before the hold callback runs.
        /// </summary>
        [SerializeField]
        private float holdTime = 0.5f;

        private Func<bool> onPress;
        private Action<Vector2> onDrag;
        private Action onRelease;
        private Action onHold;

        private bool pressed;
        private bool holdSent;
        private float pressTime;
        private Vector2 pressPosition;
        private Vector2 dragPosition;
        private Vector2 frameDelta;

        public bool Pressed { get { return pressed; } }

        public Vector2 DirectionDelta { get; private set; }

        public Vector2 Direction { get { return pressed ? (dragPosition - pressPosition).normalized : Vector2.zero; } }

        public float Magnitude { get { return pressed ? Mathf.Clamp01((dragPosition - pressPosition).magnitude / maxDistance) : 0f; } }

        public void SetPressCallback(Func<bool> callback)
        {
            onPress = callback;
        }

        public void SetDragCallback(Action<Vector2> callback)
        {
            onDrag = callback;
        }

        public void SetReleaseCallback(Action callback)
        {
            onRelease = callback;
        }

        public void SetHoldCallback(Action callback)
        {
            onHold = callback;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!enabled)
                return;

            // Without a press callback every press is taken.
            pressed = onPress == null || onPress();
            holdSent = false;
            pressTime = Time.time;
            pressPosition = eventData.position;
            dragPosition = eventData.position;
            frameDelta = Vector2.zero;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!pressed)
                return;

            if (Vector2.Distance(pressPosition, eventData.position) > maxDistance)
            {
                Release();
                return;
            }

            dragPosition = eventData.position;
            frameDelta += eventData.delta;
            if (onDrag != null)
                onDrag(eventData.position);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!pressed)
                return;

            Release();
        }

        private void Update()
        {
            DirectionDelta = frameDelta;
            frameDelta = Vector2.zero;

            // The hold fires once per press, after holdTime of the press being kept.
            if (pressed && !holdSent && Time.time - pressTime >= holdTime)
            {
                holdSent = true;
                if (onHold != null)
                    onHold();
            }
        }

        private void OnDisable()
        {
            // A button turned off while pressed lets go of its press, so the slot is not left in use.
            if (pressed)
                Release();
        }

        private void Release()
        {
            pressed = false;
            if (onRelease != null)
                onRelease();
        }
    }
}
