using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.UI
{
	/// <summary>
	/// A button held and dragged. IsPressed while a pointer holds it; DirectionDelta is how far the
	/// pointer moved this frame. A hold counts as a hard press until the pointer has moved more
	/// than dragThreshold from where it went down: HardPressTime is the held time of that hard
	/// press and HardPressDropped tells that it turned into a drag.
	/// </summary>
	public class PressableButton : Button, IDragHandler
	{
		[SerializeField] private float dragThreshold = 10f;

		private Vector2 pressPosition;
		private Vector2 frameDelta;

		public bool IsPressed { get; private set; }
		public float HardPressTime { get; private set; }
		public bool HardPressDropped { get; private set; }
		public Vector2 DirectionDelta { get; private set; }

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (!IsInteractable())
				return;
			IsPressed = true;
			HardPressTime = 0f;
			HardPressDropped = false;
			pressPosition = eventData.position;
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			IsPressed = false;
			HardPressTime = 0f;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!IsPressed)
				return;
			frameDelta += eventData.delta;
			if ((eventData.position - pressPosition).magnitude > dragThreshold)
				HardPressDropped = true;
		}

		private void Update()
		{
			DirectionDelta = frameDelta;
			frameDelta = Vector2.zero;
			if (IsPressed && !HardPressDropped)
				HardPressTime += Time.deltaTime;
		}
	}
}
