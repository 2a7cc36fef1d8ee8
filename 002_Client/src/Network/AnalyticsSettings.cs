/*
 * Serializable holder for analytics switches and keys, edited in the Unity inspector.
 */
using UnityEngine;

namespace Client.Network
{
	[System.Serializable]
	public class AnalyticsSettings
	{
		public bool FirebaseAnalyticsEnabled;
		public string AppsFlyerDevKey;
		public string DevToDevAppId = "YOUR_DEVTODEV_APP_ID";
		public string DevToDevSecretKey = "YOUR_DEVTODEV_SECRET_KEY";
	}
}
