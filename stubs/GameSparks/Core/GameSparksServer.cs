// Stand-in for the game's backend behind the GameSparks SDK: keeps the one player record in memory.
// A guest (device) sign-in makes it; it has no accounts elsewhere, no catalogue, no event scripts
// and no matchmaking pool, so whatever needs the server's rules is answered with an error.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
    internal static class GameSparksServer
    {
        internal class PlayerRecord
        {
            public string UserId;
            public string AuthToken;
            public string DeviceId;
            public string DisplayName;
            public DateTime Created;
            public readonly Dictionary<string, object> Currencies = new Dictionary<string, object>();
            public readonly Dictionary<string, object> VirtualGoods = new Dictionary<string, object>();
            public readonly Dictionary<string, object> ExternalIds = new Dictionary<string, object>();
            public readonly Dictionary<string, object> ScriptData = new Dictionary<string, object>();
        }

        internal static PlayerRecord Player { get; private set; }
        internal static bool SignedIn { get; private set; }

        /// <summary>The script data of the next answer to an event or purchase; set only by a test (GS.SetScriptDataForTest).</summary>
        internal static GSData NextAnswerScriptData { get; set; }

        /// <summary>Signs in the device's player, making a new record when there is none for this device.</summary>
        internal static void SignInDevice(string deviceId)
        {
            if (Player == null || Player.DeviceId != deviceId)
            {
                Player = new PlayerRecord
                {
                    UserId = Guid.NewGuid().ToString("N").Substring(0, 24),
                    DeviceId = deviceId,
                    DisplayName = "Guest",
                    Created = DateTime.UtcNow
                };
            }
            SignIn();
        }

        internal static bool ResumeSession(string userId, string authToken)
        {
            if (Player == null || Player.UserId != userId || Player.AuthToken == null || Player.AuthToken != authToken)
                return false;
            SignedIn = true;
            return true;
        }

        internal static void SignOut()
        {
            SignedIn = false;
            if (Player != null) Player.AuthToken = null;
        }

        internal static void Forget()
        {
            Player = null;
            SignedIn = false;
            NextAnswerScriptData = null;
        }

        internal static GSData Error(string field, string code)
        {
            return new GSData(new Dictionary<string, object> { { field, code } });
        }

        private static void SignIn()
        {
            Player.AuthToken = Guid.NewGuid().ToString("N");
            SignedIn = true;
        }
    }
}
