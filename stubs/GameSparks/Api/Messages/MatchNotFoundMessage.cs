// Stand-in for GameSparks.Api.Messages.MatchNotFoundMessage (GameSparks SDK): a search ended without
// a match; Listener receives it.
using System;

namespace GameSparks.Api.Messages
{
    public class MatchNotFoundMessage
    {
        public static Action<MatchNotFoundMessage> Listener { get; set; }

        public string MatchShortCode { get; set; }
    }
}
