using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
	/// <summary>
	/// Counts scaled time while its updater ticks it and raises OnTimeElapsed once the interval has
	/// passed. Start (re)starts the count; after it fires the timer stops until started again.
	/// </summary>
	internal class UITimer : IUpdatable
	{
		private IObservable<IUpdatable> updater;
		private float interval;
		private float elapsed;
		private bool isRunning;

		public UITimer(IObservable<IUpdatable> updater)
		{
			OnTimeElapsed = new Button.ButtonClickedEvent();
			SetUpdater(updater);
		}

		public Button.ButtonClickedEvent OnTimeElapsed { get; private set; }

		/// <summary>
		/// Seconds from Start to OnTimeElapsed.
		/// </summary>
		public void SetInterval(float seconds)
		{
			interval = seconds;
		}

		public void Start()
		{
			elapsed = 0;
			if (isRunning)
				return;
			isRunning = true;
			if (updater != null)
				updater.AddObserver(this);
		}

		public void Stop()
		{
			if (!isRunning)
				return;
			isRunning = false;
			if (updater != null)
				updater.RemoveObserver(this);
		}

		public void Update()
		{
			if (!isRunning)
				return;
			elapsed += Time.deltaTime;
			if (elapsed < interval)
				return;
			Stop();
			OnTimeElapsed.Invoke();
		}

		public void SetUpdater(IObservable<IUpdatable> updater)
		{
			if (isRunning && this.updater != null)
			{
				this.updater.RemoveObserver(this);
				if (updater != null)
					updater.AddObserver(this);
			}
			this.updater = updater;
		}
	}
}
