/*
 * Moves the main fill from start to end while the diff image, anchored at the end value, shrinks
 * from the full difference to zero.
 */
using UnityEngine;

namespace Client.UI.AnimatedProgressbar
{
	class ProgressbarFillDecrease : ProgressbarFill
	{
		public ProgressbarFillDecrease(RectTransform fillZone, RectTransform fillImg, RectTransform fillDiffImg) : base(fillZone, fillImg, fillDiffImg) {}

		protected override float GetFillVal(float progress)
		{
			return startVal + startEndDiff * progress;
		}

		protected override float GetDiffVal(float progress)
		{
			return Mathf.Abs(startEndDiff - startEndDiff * progress);
		}

		protected override float GetDiffImgPivot(float startVal, float endVal)
		{
			// From 0.8 to 0.3, the diff image sits at 0.3 with pivot 0, covers 0.3 to 0.8, and
			// shrinks back toward 0.3.
			return startVal > endVal ? 0f : 1f;
		}

		protected override float GetDiffImgPos(float startVal, float endVal)
		{
			return endVal;
		}
	}

}
