/*
 * Builds a SimpleObjectConcealer for the target object with its starting visibility, without an
 * updater.
 */
using UnityEngine.EventSystems;

namespace Client.UI.Concealers.Builders
{
	class SimpleConcealerBuilder : ConcealerBuilder
	{
		protected override IObjectConcealer Build()
		{
			return new SimpleObjectConcealer(TargetObject, IsVisibleAtStart);
		}
	}
}
