using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.MonoBehaviours
{
	/// <summary>
	/// A button that tells whether it is held. With pressOnPointerEnter a pointer that is already
	/// down and slides onto the button presses it too, and sliding off releases it.
	/// </summary>
	public class ExtendedButton : Button
	{
		public bool pressOnPointerEnter;

		private bool isHeld;

		/// <summary>
		/// Held by a pointer while the button is active and interactable.
		/// </summary>
		public bool IsPressed
		{
			get { return isHeld && IsActive() && IsInteractable(); }
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			isHeld = true;
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			isHeld = false;
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			if (pressOnPointerEnter && eventData.dragging)
				isHeld = true;
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			if (pressOnPointerEnter)
				isHeld = false;
		}

		private void OnDisable()
		{
			isHeld = false;
		}
	}
}
