/*
 * A scroll view that exposes whether a drag gesture is in progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
    public class ScrollRectExtention : ScrollRect
    {
        /// <summary>
        /// True from drag start to drag end, so other code can tell a drag from a tap.
        /// </summary>
        public bool Dragging { get; private set; }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // The base handlers run first, so scrolling works as usual before the flag changes.
            base.OnBeginDrag(eventData);
            Dragging = true;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            Dragging = false;
        }
    }
}
