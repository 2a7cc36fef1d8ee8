// Stand-in for GameSparks.Api.Messages.MatchFoundMessage (GameSparks SDK): a search found a match and
// where its real-time session is, with its participants (peer id, display name and the participant
// data of their search); Listener receives it. The in-process backend has no pool, so it never sends one.
using System;
using System.Collections.Generic;
using GameSparks.Core;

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
        public IEnumerable<_Participant> Participants { get; set; }

        public class _Participant
        {
            public int? PeerId { get; set; }
            public string DisplayName { get; set; }
            public GSData ParticipantData { get; set; }
        }
    }
}
