// Stand-in for GameSparks.Api.Requests.MatchmakingRequest (GameSparks SDK): the search is taken, and
// as the backend has no pool of players it then sends MatchNotFoundMessage. Action "cancel" stops a
// search. The searcher's participant data is taken; with no pool, no match carries it.
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class MatchmakingRequest : GSRequest<MatchmakingResponse>
    {
        private string matchShortCode;
        private string action;

        public MatchmakingRequest SetMatchShortCode(string value)
        {
            matchShortCode = value;
            return this;
        }

        public MatchmakingRequest SetSkill(long value)
        {
            return this;
        }

        public MatchmakingRequest SetParticipantData(GSRequestData value)
        {
            return this;
        }

        public MatchmakingRequest SetAction(string value)
        {
            action = value;
            return this;
        }

        protected override MatchmakingResponse Answer()
        {
            if (string.IsNullOrEmpty(matchShortCode))
                return Failure("matchShortCode", "REQUIRED");
            return new MatchmakingResponse();
        }

        protected override void Answered(MatchmakingResponse response)
        {
            if (!response.HasErrors && action != "cancel")
                MatchNotFoundMessage.Listener?.Invoke(new MatchNotFoundMessage { MatchShortCode = matchShortCode });
        }
    }
}
