// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): there is no account
// here, so sign-in answers false and there is no server auth code (null).
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            if (instance == null)
                instance = new PlayGamesPlatform();
            return instance;
        }

        /// <summary>Calls back at once with false: there is no account to sign in with.</summary>
        public void Authenticate(Action<bool> callback, bool silent = false)
        {
            if (DebugLogEnabled)
                Console.WriteLine("[GooglePlayGames] Authenticate (silent: " + silent + "): no account");
            callback?.Invoke(false);
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void SignOut()
        {
        }

        /// <summary>Calls back at once with null: nobody is signed in, so there is no code.</summary>
        public void GetAnotherServerAuthCode(bool reAuthenticate, Action<string> callback)
        {
            callback?.Invoke(null);
        }
    }
}
