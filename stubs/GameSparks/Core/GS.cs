// Stand-in for GameSparks.Core.GS (GameSparks SDK): the connection to the game's backend. Here the
// backend is in-process (GameSparksServer): Initialise makes it available at once, nothing goes over
// the network, and a proxy set with Proxy is only kept. ServiceEndPoint, Proxy and ResumeSession answer
// what the project's lobby (GameSparksLobbyNetwork) calls.
using System.Net;

namespace GameSparks.Core
{
    public static class GS
    {
        public static bool Available { get; private set; }

        /// <summary>True while a player is signed in on the backend.</summary>
        public static bool Authenticated => GameSparksServer.SignedIn;

        /// <summary>Where the backend is reached; the in-process backend has no socket of its own.</summary>
        public static IPEndPoint ServiceEndPoint { get; } = new IPEndPoint(IPAddress.Loopback, 443);

        /// <summary>A relay to reach the backend through; kept, not used.</summary>
        public static IPEndPoint Proxy { get; set; }

        public static void Initialise()
        {
            Available = true;
        }

        public static void Disconnect()
        {
            Available = false;
        }

        public static void Reconnect()
        {
            Initialise();
        }

        /// <summary>Signs the player in again with the user id and auth token of an earlier sign-in.</summary>
        public static bool ResumeSession(string userId, string authToken)
        {
            return Available && GameSparksServer.ResumeSession(userId, authToken);
        }

        /// <summary>
        /// Test only: the backend has no scripts, so it writes no script data. This sets the signed-in
        /// player's script data (answered with the account details), or with nextAnswer the script
        /// data of the next answer to an event or purchase, which that answer then carries instead of
        /// its error.
        /// </summary>
        public static void SetScriptDataForTest(GSData scriptData, bool nextAnswer)
        {
            if (nextAnswer)
            {
                GameSparksServer.NextAnswerScriptData = scriptData;
                return;
            }
            foreach (var pair in scriptData.BaseData)
                GameSparksServer.Player.ScriptData[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Test only: the backend has no catalogue, so nothing can be bought. This sets how many of a
        /// good the signed-in player holds, as the account details answer them.
        /// </summary>
        public static void SetVirtualGoodForTest(string shortCode, int amount)
        {
            GameSparksServer.Player.VirtualGoods[shortCode] = amount;
        }

        /// <summary>A fresh start: not available, no proxy, and the backend forgets its player.</summary>
        public static void Reset()
        {
            Available = false;
            Proxy = null;
            GameSparksServer.Forget();
        }
    }
}
