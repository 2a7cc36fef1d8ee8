using System;

namespace Client.UI
{
	/// <summary>
	/// Counts down to an end time on the UTC clock. Update, called by the owner every frame, raises
	/// OnTimeChanged once a second (also after the end is reached, as the time left stays zero).
	/// </summary>
	public class Timer
	{
		private DateTime endTime;
		private DateTime lastTick;

		public event Action OnTimeChanged;

		/// <summary>
		/// endTime is a UTC time.
		/// </summary>
		public void Init(DateTime endTime)
		{
			this.endTime = endTime;
			lastTick = DateTime.UtcNow;
		}

		public void Update()
		{
			var now = DateTime.UtcNow;
			if (now - lastTick < TimeSpan.FromSeconds(1))
				return;
			lastTick = now;
			if (OnTimeChanged != null)
				OnTimeChanged();
		}

		/// <summary>
		/// Whole seconds left, never below zero.
		/// </summary>
		public TimeSpan GetTimeLeft()
		{
			var left = endTime - DateTime.UtcNow;
			if (left <= TimeSpan.Zero)
				return TimeSpan.Zero;
			return TimeSpan.FromSeconds(Math.Ceiling(left.TotalSeconds));
		}
	}
}
