/*
 * Animates a normalized progress bar from its current Value to a target, drawing through a
 * ProgressbarFill strategy chosen by Mode. Set records the start, target and duration and resets
 * the fill. ApplyWithAnim starts playback after a delay, ApplyInstantly jumps to the end, and
 * Update moves Value along fillCurve each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.AnimatedProgressbar
{
	public class AnimatedProgressbar : MonoBehaviour
	{
		[SerializeField] private RectTransform fillZone;
		[SerializeField] private RectTransform fillRectTransform;
		[SerializeField] private Graphic fillGraphic;
		[SerializeField] private RectTransform fillDiffImg;
		[SerializeField] private AnimationCurve fillCurve;
		[SerializeField] private Mode mode;

		private ProgressbarFill fill;

		public float delayBeforeFillStart = 1f;
		[Header("Time to fill bar from 0 to 1")]
		public float maxAnimTime = 3f;

		private float startVal;
		public float Value { get; private set; }

		public float TargetValue { get; private set; }

		private float startEndDiff;
		private float animSpeed;
		private float animTime;

		/// <summary>
		/// isPlaying means playback was requested; IsPlaying means the start delay has passed and
		/// the bar is advancing.
		/// </summary>
		private bool isPlaying;
		public bool IsPlaying { get; private set; }

		private float startTime;

		public Mode Mode
		{
			get { return mode; }
			set
			{
				// The fill is rebuilt only when the mode changes or no fill exists yet; Awake
				// relies on the null case to create the first one. A mode without a case leaves
				// fill unchanged.
				if(fill != null && value == mode)
					return;
				mode = value;
				switch (mode)
				{
					case Mode.DiffDecrease:
						fill = new ProgressbarFillDecrease(fillZone, fillRectTransform, fillDiffImg);
						break;
					case Mode.DiffIncreaseAndStay:
						fill = new ProgressbarFillIncreaseAndStay(fillZone, fillRectTransform, fillDiffImg);
						break;
				}
			}
		}

		public void SetFillColor(Color color)
		{
			if(fillGraphic)
				fillGraphic.color = color;
		}

		public Color GetFillColor()
		{
			return fillGraphic ? fillGraphic.color : Color.clear;
		}

		/// <summary>
		/// Value is normalized and in [0, 1]
		/// </summary>
		public void Set(float value)
		{
			value = Mathf.Clamp01(value);
			startVal = Value;
			TargetValue = value;
			startEndDiff = value - startVal;
			// Duration scales with distance: with maxAnimTime 3, going from 0.2 to 0.7 takes 1.5s.
			animTime = Mathf.Abs(startEndDiff * maxAnimTime);
			animSpeed = animTime == 0 ? 0 : Mathf.Abs(startEndDiff / animTime);
			// Needs the fill created in Awake.
			fill.SetStartValues(startVal, value);
			fill.SetProgress(0f);
		}

		/// <summary>
		/// If value less leftBorder/greater rightBorder value = leftBorder/rightBorder
		/// </summary>
		public void Set(float leftBorder, float rightBorder, float value)
		{
			if(rightBorder < leftBorder)
				rightBorder = leftBorder;
			if(value < leftBorder)
				value = leftBorder;
			else if(value > rightBorder)
				value = rightBorder;
			var diff = rightBorder - leftBorder;
			// Example: range 10..20, value 15 gives 0.5. An equal range counts as full, since the
			// value already sits on the right border.
			value = diff > 0 ? (value - leftBorder) / diff : 1f;
			Set(value);
		}

		public void SetAndPlay(float value)
		{
			Set(value);
			ApplyWithAnim();
		}

		public void SetAndPlay(float leftBorder, float rightBorder, float value)
		{
			Set(leftBorder, rightBorder, value);
			ApplyWithAnim();
		}

		public void SetAndPlayInstantly(float value)
		{
			Set(value);
			ApplyInstantly();
		}

		public void SetAndPlayInstantly(float leftBorder, float rightBorder, float value)
		{
			Set(leftBorder, rightBorder, value);
			ApplyInstantly();
		}

		public virtual void ApplyWithAnim()
		{
			// Does nothing when the bar is already at the target.
			if(Value == TargetValue)
				return;
			// A fresh start waits delayBeforeFillStart. A restart during visible playback begins
			// again from now. A request still in its delay keeps its scheduled start.
			if(!isPlaying)
				startTime = Time.time + delayBeforeFillStart;
			else if(IsPlaying)
			{
				startTime = Time.time;
			}
			isPlaying = true;
		}

		public virtual void ApplyInstantly()
		{
			// Jumps to the target and cancels any playback.
			Value = startVal + startEndDiff;
			fill.SetProgress(1f);
			isPlaying = false;
		}

		public virtual void StopFill()
		{
			isPlaying = false;
		}

		private void UpdatePlaying()
		{
			IsPlaying = isPlaying && Time.time >= startTime;
			if(!IsPlaying)
				return;
			var time = Time.time - startTime;
			// The curve is sampled at elapsed time divided by duration, and a zero duration
			// finishes at once. Playback stops only when the curve returns exactly 1.
			var progress = animTime == 0 ? 1 : fillCurve.Evaluate(time / animTime);
			fill.SetProgress(progress);
			Value = startVal + startEndDiff * progress;
			
			if(progress == 1)
				isPlaying = false;
		}

		protected virtual void Awake()
		{
			Mode = mode;
		}

		protected virtual void Update()
		{
			UpdatePlaying();
		}
	}
}
