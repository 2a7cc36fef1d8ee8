/*
 * Base for builders whose concealers need an updater. A null updater only logs a warning and
 * leaves the field null.
 */
namespace Client.UI.Concealers.Builders
{
	abstract class UpdatableConcealerBuilder : ConcealerBuilder
	{
		protected IObservable<IUpdatable> updater;
		public UpdatableConcealerBuilder(IObservable<IUpdatable> updater)
		{
			if(updater == null)
			{
				UnityEngine.Debug.LogWarning("Updater == null!");
				return;
			}
			this.updater = updater;
		}
	}
}
