namespace Client.UI.Concealers.Builders
{
	/// <summary>
	/// Builds AlphaScaleConcealers that the given updater ticks.
	/// </summary>
	class AlphaScaleConcealerBuilder : UpdatableConcealerBuilder
	{
		public AlphaScaleConcealerBuilder(IObservable<IUpdatable> updater) : base(updater) {}

		protected override IObjectConcealer Build()
		{
			var obj = new AlphaScaleConcealer(TargetObject, IsVisibleAtStart);
			obj.SetUpdater(updater);
			SetDefaults(obj);
			return obj;
		}

		/// <summary>
		/// The alpha/scale concealer keeps its own speed; subclasses add their own defaults.
		/// </summary>
		protected virtual void SetDefaults(IObjectConcealer obj)
		{
		}
	}
}
