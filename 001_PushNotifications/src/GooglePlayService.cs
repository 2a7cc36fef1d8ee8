/*
 * Sets up Google Play Games in Start and attempts a silent sign-in, then hands itself to
 * GooglePlayApi.Init whatever the sign-in result. The remaining members pass login, logout, user
 * id and auth-code requests through to the activated platform.
 */
using Client.Network;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GooglePlayService : MonoBehaviour, IGooglePlayService
{
    /// <summary>
    /// Assigned only in Start, so the properties and methods below need Start to have run first.
    /// </summary>
    private PlayGamesPlatform socialPlatform;

	private void Start()
	{
        var config = new PlayGamesClientConfiguration.Builder().
            RequestServerAuthCode(false).
            Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        socialPlatform = PlayGamesPlatform.Activate();

        socialPlatform.Authenticate((bool result) => 
        {
            GooglePlayApi.Init(this);
        },
        silent: true);
	}

    public bool IsLoggedIn
    {
        get
        {
            return socialPlatform.IsAuthenticated();
        }
    }

    public string UserId
    {
        get
        {
            return socialPlatform.localUser.id;
        }
    }

    public void Login(Action<bool> callback) 
    {
        socialPlatform.Authenticate(callback);
    }

    public void Logout()
    {
        socialPlatform.SignOut();
    }

    public void RequestAuthCode(Action<string> callback)
    {
        socialPlatform.GetAnotherServerAuthCode(false, callback);
    }
}
