using UnityEngine;

namespace Client.UI.Concealers
{
	/// <summary>
	/// An AlphaScaleConcealer that also shakes its target when shown: for ShakingTime seconds the
	/// target is moved up to the delta position and turned up to the delta rotation (degrees
	/// around Z) at random each update, then put back. With DecreaseShaking the shake fades out
	/// over that time.
	/// </summary>
	class ScaleAndShakeConcealer : AlphaScaleConcealer
	{
		private readonly Vector3 basePosition;
		private readonly Quaternion baseRotation;
		private float deltaPosition = 5f;
		private float deltaRotation = 5f;
		private float shakeTimeLeft;

		public ScaleAndShakeConcealer(GameObject target, bool isVisibleAtStart) : base(target, isVisibleAtStart)
		{
			basePosition = target.transform.localPosition;
			baseRotation = target.transform.localRotation;
			ShakingTime = 0.3f;
		}

		public bool DecreaseShaking { get; set; }

		public float ShakingTime { get; set; }

		public void SetDeltaPosition(float val)
		{
			deltaPosition = val;
		}

		public void SetDeltaRotation(float val)
		{
			deltaRotation = val;
		}

		public override void Show()
		{
			shakeTimeLeft = ShakingTime;
			base.Show();
		}

		protected override bool IsStillMoving()
		{
			return shakeTimeLeft > 0;
		}

		protected override void Apply()
		{
			base.Apply();
			if (shakeTimeLeft <= 0)
				return;

			shakeTimeLeft -= Time.deltaTime;
			if (shakeTimeLeft <= 0 || !IsVisible)
			{
				shakeTimeLeft = 0;
				target.transform.localPosition = basePosition;
				target.transform.localRotation = baseRotation;
				return;
			}

			var strength = DecreaseShaking ? shakeTimeLeft / ShakingTime : 1f;
			var offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * deltaPosition * strength;
			target.transform.localPosition = basePosition + offset;
			target.transform.localRotation = baseRotation * Quaternion.Euler(0f, 0f, Random.Range(-deltaRotation, deltaRotation) * strength);
		}
	}
}
