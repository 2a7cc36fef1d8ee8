/*
 * Google Play sign-in contract: login reporting a bool, logout, and an auth code request delivered
 * through a callback.
 */
using System;

namespace Client.Network {
    public interface IGooglePlayService {
        bool    IsLoggedIn      { get; }
        string  UserId          { get; }

        void Login(Action<bool> callback);
        void Logout();
        void RequestAuthCode(Action<string> callback);
    }
}
