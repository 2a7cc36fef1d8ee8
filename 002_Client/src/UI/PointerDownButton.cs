/*
 * A button whose click action runs on press instead of release.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
    public class PointerDownButton : Button
    {
        /// <summary>
        /// Left empty so a release does not trigger the click a second time.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {

        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
        }
    }

    
}
