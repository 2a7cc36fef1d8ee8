using UnityEngine;
using UnityEngine.EventSystems;

namespace Client.Game.HUD
{
    /// <summary>
    /// The sprint button: pressed while a pointer holds it down. InputManager also asks whether the
    /// move joystick's press point lies on the button, to start a sprint by sliding onto it.
    /// </summary>
    internal class SprintButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool Pressed { get; private set; }

        public void OnPointerDown(PointerEventData eventData)
        {
            Pressed = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Pressed = false;
        }

        /// <summary>
        /// True when the screen point falls inside the button's rectangle.
        /// </summary>
        public bool IsPointInRectangle(Vector2 screenPoint)
        {
            var rectTransform = (RectTransform)transform;
            Vector3 localPoint = rectTransform.InverseTransformPoint(screenPoint);
            return rectTransform.rect.Contains(localPoint);
        }

        private void OnDisable()
        {
            Pressed = false;
        }
    }
}
