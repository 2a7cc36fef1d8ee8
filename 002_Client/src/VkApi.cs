using UnityEngine;
using Vk;

namespace Client
{
    /// <summary>
    /// VK sign-in for the lobby: Login starts the platform's sign-in and callers check IsLoggedIn
    /// a few frames later; AccessToken goes to the lobby's LoginVk and LinkVkAccountRequest.
    /// </summary>
    public static class VkApi
    {
        public static string AccessToken
        {
            get { return VkSdk.AccessToken; }
        }

        public static void Init()
        {
            VkSdk.Init();
        }

        public static bool IsLoggedIn()
        {
            return VkSdk.IsLoggedIn;
        }

        public static void Login()
        {
            VkSdk.Login(result =>
            {
                if (!result)
                {
                    Debug.Log("VK login failed");
                }
            });
        }

        public static void Logout()
        {
            VkSdk.Logout();
        }

        /// <summary>
        /// Opens the community page of the group with the given id.
        /// </summary>
        public static void OpenGroup(int groupId)
        {
            Application.OpenURL("https://vk.com/club" + groupId);
        }
    }
}
