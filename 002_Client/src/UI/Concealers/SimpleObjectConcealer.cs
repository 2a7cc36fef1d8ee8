using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.Concealers
{
	/// <summary>
	/// Shows and hides its target at once by its active state; both events fire straight away.
	/// </summary>
	class SimpleObjectConcealer : IObjectConcealer
	{
		private readonly GameObject target;

		public SimpleObjectConcealer(GameObject target, bool isVisibleAtStart)
		{
			this.target = target;
			OnShownUp = new Button.ButtonClickedEvent();
			OnHiddenDown = new Button.ButtonClickedEvent();
			IsVisible = isVisibleAtStart;
			target.SetActive(isVisibleAtStart);
		}

		public bool IsVisible { get; private set; }

		public Button.ButtonClickedEvent OnShownUp { get; private set; }
		public Button.ButtonClickedEvent OnHiddenDown { get; private set; }

		public void Show()
		{
			IsVisible = true;
			target.SetActive(true);
			OnShownUp.Invoke();
		}

		public void Hide()
		{
			IsVisible = false;
			target.SetActive(false);
			OnHiddenDown.Invoke();
		}
	}
}
