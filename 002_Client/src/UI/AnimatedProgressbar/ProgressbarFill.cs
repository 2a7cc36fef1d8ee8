/*
 * Strategy that draws the bar as two images stretched inside fillZone: the main fill, and a diff
 * image that shows the change between start and end. SetStartValues anchors both images.
 * SetProgress then sizes them from the subclass values, as fractions of the fillZone width.
 */
using UnityEngine;

namespace Client.UI.AnimatedProgressbar
{
	abstract class ProgressbarFill
	{
		private RectTransform fillZone;
		private RectTransform fillImg;
		private RectTransform fillDiffImg;

		protected float startVal;
		protected float endVal;
		protected float startEndDiff;

		public ProgressbarFill(RectTransform fillZone, RectTransform fillImg, RectTransform fillDiffImg)
		{
			this.fillZone = fillZone;
			this.fillImg = fillImg;
			this.fillDiffImg = fillDiffImg;
		}

		public void SetStartValues(float startVal, float endVal)
		{
			this.startVal = startVal;
			this.endVal = endVal;
			startEndDiff = endVal - startVal;

			var imgPos = GetDiffImgPos(startVal, endVal);
			var imgPivot = GetDiffImgPivot(startVal, endVal);

			// The diff image is anchored at a fractional position along the zone and grows from
			// its pivot side.
			fillDiffImg.anchorMin = new Vector2(imgPos, 0f);
			fillDiffImg.anchorMax = new Vector2(imgPos, 1f);
			fillDiffImg.anchoredPosition = Vector3.zero;
			fillDiffImg.pivot = new Vector2(imgPivot, 0.5f);

			// The main fill is anchored to the left edge and grows to the right.
			fillImg.anchorMin = Vector2.zero;
			fillImg.anchorMax = new Vector2(0f, 1f);
			fillImg.pivot = new Vector2(0f, .5f);
		}

		public void SetProgress(float progress)
		{
			progress = Mathf.Clamp01(progress);
			SetFillValue(GetFillVal(progress), fillImg);
			SetFillValue(GetDiffVal(progress), fillDiffImg);

		}

		private void SetFillValue(float value, RectTransform fillTransform)
		{
			var width = fillZone.rect.width;
			// Width is the value times the zone width. A height delta of 0 keeps the full anchored
			// height.
			fillTransform.sizeDelta = new Vector2(width * value, 0f);
		}

		protected abstract float GetFillVal(float progress);
		protected abstract float GetDiffVal(float progress);
		protected abstract float GetDiffImgPivot(float startVal, float endVal);
		protected abstract float GetDiffImgPos(float startVal, float endVal);
	}
}
