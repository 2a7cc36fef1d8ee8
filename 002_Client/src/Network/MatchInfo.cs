using System;

namespace Client.Network {
    /// <summary>
    /// The match that matchmaking found: its id, whether it is the tutorial match, and where the
    /// game network connects for it.
    /// </summary>
    [Serializable]
    public class MatchInfo {
        public string matchId;
        public bool   isTutorial;
        /// <summary>
        /// Address, port and access token of the real-time session.
        /// </summary>
        public string host;
        public int    port;
        public string accessToken;
    }
}
