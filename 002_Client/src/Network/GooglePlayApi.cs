/*
 * Static facade that forwards Google Play sign-in calls to a service supplied once through Init.
 */
using System;

namespace Client.Network
{
	public static class GooglePlayApi
	{
		private static IGooglePlayService googlePlayService;

		public static bool IsInit { get; private set; }

		/// <summary>
		/// These properties and the methods below dereference the service, so Init must have run
		/// first.
		/// </summary>
		public static string UserId { get { return googlePlayService.UserId; } }
		public static bool IsLoggedIn { get { return googlePlayService.IsLoggedIn; } }

		/// <summary>
		/// Only the first successful call takes effect; later calls are ignored. A null service
		/// throws and leaves IsInit false.
		/// </summary>
		public static void Init(IGooglePlayService service)
		{
			if(IsInit)
				return;
			googlePlayService = service ?? throw new NullReferenceException("GooglePlay API Init failed!");
			IsInit = true;
		}

		public static void Login(Action<bool> callback)
		{
			googlePlayService.Login(callback);
		}

		public static void Logout()
		{
			googlePlayService.Logout();
		}

		public static void RequestAuthCode(Action<string> callback)
		{
			googlePlayService.RequestAuthCode(callback);
		}
	}
}
