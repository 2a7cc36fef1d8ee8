/*
 * Keeps the main fill at the start value while the diff image, anchored there, grows to cover the
 * change.
 */
using UnityEngine;

namespace Client.UI.AnimatedProgressbar
{
	class ProgressbarFillIncreaseAndStay : ProgressbarFill
	{
		public ProgressbarFillIncreaseAndStay(RectTransform fillZone, RectTransform fillImg, RectTransform fillDiffImg) :
			base(fillZone, fillImg, fillDiffImg) {}

		protected override float GetFillVal(float progress)
		{
			return startVal;
		}

		protected override float GetDiffVal(float progress)
		{
			return Mathf.Abs(startEndDiff * progress);
		}

		protected override float GetDiffImgPivot(float startVal, float endVal)
		{
			// Pivot 0 when increasing makes the image grow right from the start; pivot 1 when
			// decreasing makes it grow left.
			return startVal > endVal ? 1f : 0f;
		}

		protected override float GetDiffImgPos(float startVal, float endVal)
		{
			return startVal;
		}
	}
}
