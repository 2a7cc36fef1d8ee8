using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.Concealers
{
	/// <summary>
	/// Fades and scales its target in and out. Visibility goes from 0 (hidden: alpha 0, scale 0,
	/// inactive) to 1 (shown: alpha 1, the target's own scale) at Speed per second, ticked by the
	/// updater it registers with while it moves. Without an updater, Show and Hide act at once.
	/// IsVisible tells where it is heading, so it changes as soon as Show or Hide is called.
	/// </summary>
	class AlphaScaleConcealer : IObjectConcealer, IUpdatable
	{
		protected readonly GameObject target;
		private readonly CanvasGroup canvasGroup;
		private readonly Vector3 shownScale;
		private IObservable<IUpdatable> updater;
		private bool isUpdating;

		/// <summary>
		/// 0 is hidden, 1 is shown.
		/// </summary>
		protected float visibility;

		public AlphaScaleConcealer(GameObject target, bool isVisibleAtStart)
		{
			this.target = target;
			shownScale = target.transform.localScale;
			canvasGroup = target.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
				canvasGroup = target.AddComponent<CanvasGroup>();
			OnShownUp = new Button.ButtonClickedEvent();
			OnHiddenDown = new Button.ButtonClickedEvent();
			Speed = 5f;
			IsVisible = isVisibleAtStart;
			visibility = isVisibleAtStart ? 1f : 0f;
			Apply();
			target.SetActive(isVisibleAtStart);
		}

		/// <summary>
		/// Share of the full change made per second; 5 shows or hides in 0.2 s.
		/// </summary>
		public float Speed { get; set; }

		public bool IsVisible { get; private set; }

		public Button.ButtonClickedEvent OnShownUp { get; private set; }
		public Button.ButtonClickedEvent OnHiddenDown { get; private set; }

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (isUpdating && this.updater != null)
				this.updater.RemoveObserver(this);
			isUpdating = false;
			this.updater = updater;
		}

		public virtual void Show()
		{
			IsVisible = true;
			target.SetActive(true);
			StartMoving();
		}

		public void Hide()
		{
			IsVisible = false;
			StartMoving();
		}

		public void Update()
		{
			var step = Speed * Time.deltaTime;
			visibility = Mathf.MoveTowards(visibility, IsVisible ? 1f : 0f, step);
			Apply();
			if (visibility == (IsVisible ? 1f : 0f) && !IsStillMoving())
				Finish();
		}

		/// <summary>
		/// True while something besides alpha and scale still moves, keeping the updates coming.
		/// </summary>
		protected virtual bool IsStillMoving()
		{
			return false;
		}

		private void StartMoving()
		{
			if (updater == null)
			{
				visibility = IsVisible ? 1f : 0f;
				Apply();
				Finish();
				return;
			}
			if (!isUpdating)
			{
				isUpdating = true;
				updater.AddObserver(this);
			}
		}

		private void Finish()
		{
			if (isUpdating)
			{
				isUpdating = false;
				updater.RemoveObserver(this);
			}
			if (IsVisible)
			{
				OnShownUp.Invoke();
			}
			else
			{
				target.SetActive(false);
				OnHiddenDown.Invoke();
			}
		}

		/// <summary>
		/// Sets the target's alpha and scale from visibility.
		/// </summary>
		protected virtual void Apply()
		{
			canvasGroup.alpha = visibility;
			target.transform.localScale = shownScale * visibility;
		}
	}
}
