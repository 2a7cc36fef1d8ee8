// Stand-in for GameSparks.Api.Messages.MatchFoundMessage (GameSparks SDK): a search found a match and
// where its real-time session is; Listener receives it. The in-process backend has no pool, so it
// never sends one.
using System;

namespace GameSparks.Api.Messages
{
    public class MatchFoundMessage
    {
        public static Action<MatchFoundMessage> Listener { get; set; }

        public string MatchId { get; set; }
        public string MatchShortCode { get; set; }
        public string Host { get; set; }
        public int? Port { get; set; }
        public string AccessToken { get; set; }
    }
}
