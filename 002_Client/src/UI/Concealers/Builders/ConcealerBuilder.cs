using UnityEngine;

namespace Client.UI.Concealers.Builders
{
	/// <summary>
	/// Builds concealers for TargetObject. The settings stay on the builder between builds, so a
	/// reused builder keeps the last TargetObject and IsVisibleAtStart until they are set again.
	/// </summary>
	abstract class ConcealerBuilder
	{
		public GameObject TargetObject { get; set; }
		public bool IsVisibleAtStart { get; set; }

		/// <summary>
		/// Returns null and logs an error when no TargetObject is set.
		/// </summary>
		public IObjectConcealer BuildConcealer()
		{
			if (TargetObject == null)
			{
				Debug.LogError("Concealer target object == null!");
				return null;
			}
			return Build();
		}

		protected abstract IObjectConcealer Build();
	}
}
