/*
 * Builds ScaleAndShakeConcealer objects with the updater from the base builder, then applies the
 * base alpha-scale defaults and the shake defaults stored by the setters.
 */
namespace Client.UI.Concealers.Builders
{
	class ScaleAndShakeConcealerBuilder : AlphaScaleConcealerBuilder
	{
		private bool decreaseChaking;
		private float deltaPos;
		private float deltaRot;
		private float shakingTime;

		public ScaleAndShakeConcealerBuilder(IObservable<IUpdatable> updater) : base(updater) {}

		public void SetDefautDecreaseShaking(bool val)
		{
			decreaseChaking = val;
		}

		public void SetDefaultDeltaPos(float val)
		{
			deltaPos = val;
		}

		public void SetDefaultDeltaRot(float val)
		{
			deltaRot = val;
		}

		public void SetDefaultShakingTime(float val)
		{
			shakingTime = val;
		}

		protected override IObjectConcealer Build()
		{
			var obj = new ScaleAndShakeConcealer(TargetObject, IsVisibleAtStart);
			// updater stays null if the base constructor received null.
			obj.SetUpdater(updater);
			SetDefaults(obj);
			return obj;
		}

		protected override void SetDefaults(IObjectConcealer obj)
		{
			base.SetDefaults(obj);
			// The cast requires a ScaleAndShakeConcealer, which Build here supplies.
			var scaleAndShake = (ScaleAndShakeConcealer)obj;
			scaleAndShake.DecreaseShaking = decreaseChaking;
			// Zero means not set for these three values, so the concealer keeps its own defaults.
			if(deltaPos != 0)
				scaleAndShake.SetDeltaPosition(deltaPos);
			if(deltaRot != 0)
				scaleAndShake.SetDeltaRotation(deltaRot);
			if(shakingTime != 0)
				scaleAndShake.ShakingTime = shakingTime;
		}
	}
}
