// Stand-in for UnityEngine.UI.ScrollRect (Unity engine): a scroll view over a content rectangle. Keeps
// its content, viewport, velocity and horizontal normalized position (0..1); a change of position
// raises onValueChanged with the new position. A drag start stops the movement.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 normalized = new Vector2(0f, 1f);

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public Vector2 velocity { get; set; }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public float horizontalNormalizedPosition
        {
            get { return normalized.x; }
            set
            {
                var next = new Vector2(Mathf.Clamp01(value), normalized.y);
                if (next.x == normalized.x) return;
                normalized = next;
                onValueChanged.Invoke(normalized);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) => velocity = Vector2.zero;

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
