/*
 * Polls a fixed external URL from repeated Update calls to track whether the network is reachable,
 * with at most one request in flight at a time.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Client.Network
{
	public class ExternalServiceAvailableChecker
	{
		private const string ExternalServiceUri = "https://google.com";

		/// <summary>
		/// Starting at -10 makes the first Update start a request at once, since unscaledTime minus
		/// -10 exceeds 2.
		/// </summary>
		private static float externalServiceLastCheckTime = -10f;
		private static UnityWebRequestAsyncOperation externalServiceAsyncOp;

		internal static bool IsAvailable { get; private set; }

		internal static void Update()
		{
			if(externalServiceAsyncOp == null)
			{
				// A new request starts only after 2 seconds have passed since the last one
				// finished.
				if(Time.unscaledTime - externalServiceLastCheckTime > 2f)
				{
					var url = ExternalServiceUri;

					if(!string.IsNullOrEmpty(url))
					{
						var uwr = UnityWebRequest.Get(url);
						uwr.timeout = 5;
						externalServiceAsyncOp = uwr.SendWebRequest();
					}
				}
			}
			else if(externalServiceAsyncOp.isDone)
			{
				var uwr = externalServiceAsyncOp.webRequest;
				// Only network errors count as unavailable, so an HTTP error status still sets
				// IsAvailable to true.
				IsAvailable = uwr.isNetworkError ? false : true;
				externalServiceLastCheckTime = Time.unscaledTime;
				externalServiceAsyncOp = null;
				// Clearing the operation re-arms polling for the next interval.
				uwr.Dispose();
			}
		}
	}
}
