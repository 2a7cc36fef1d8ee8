// Stand-in for the VK SDK (VK sign-in for mobile games): sign-in is refused, so nobody is ever
// logged in and there is no access token.
using System;

namespace Vk
{
    public static class VkSdk
    {
        public static bool IsLoggedIn => false;

        public static string AccessToken => null;

        public static void Init()
        {
        }

        /// <summary>Calls back at once with false: sign-in is refused.</summary>
        public static void Login(Action<bool> callback)
        {
            Console.WriteLine("[VK] Login: refused");
            callback?.Invoke(false);
        }

        public static void Logout()
        {
        }
    }
}
