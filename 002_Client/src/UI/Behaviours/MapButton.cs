using UnityEngine;
using UnityEngine.UI;

namespace Client.UI.Behaviours
{
	/// <summary>
	/// The map on the match search screen. Each press of its button selects the next zone, in
	/// turn through as many zones as the map has children under "Labels" (one label per zone);
	/// ZoneId is the selected zone, counted from 1, that the match spawns the player in.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class MapButton : MonoBehaviour
	{
		public static int ZoneId = 1;

		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(SelectNextZone);
		}

		private void SelectNextZone()
		{
			var labels = transform.Find("Labels");
			var zonesCount = labels != null ? labels.childCount : 1;
			if (zonesCount < 1)
				zonesCount = 1;
			ZoneId = ZoneId % zonesCount + 1;
		}
	}
}
