using Client.MonoBehaviours.ProgressBar.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MonoBehaviours.ProgressBar
{
	/// <summary>
	/// A bar whose filler Image shows a percentage from 0 to 100 as its fill amount.
	/// </summary>
	public class ProgressBarBehaviour : MonoBehaviour, IIncrementable, IDecrementable
	{
		[SerializeField] private Image filler;

		private float percentage;

		public float Percentage
		{
			get { return percentage; }
		}

		/// <summary>
		/// Values outside 0..100 are clamped.
		/// </summary>
		public void SetFillerSizeAsPercentage(float percent)
		{
			percentage = Mathf.Clamp(percent, 0f, 100f);
			if (filler != null)
				filler.fillAmount = percentage / 100f;
		}

		public void IncrementValue(float inc)
		{
			SetFillerSizeAsPercentage(percentage + inc);
		}

		public void DecrementValue(float dec)
		{
			SetFillerSizeAsPercentage(percentage - dec);
		}
	}
}
