// Stand-in for GameSparks.Api.Responses.MatchmakingResponse (GameSparks SDK): the search was taken;
// its outcome comes as a MatchFoundMessage or MatchNotFoundMessage.
namespace GameSparks.Api.Responses
{
    public class MatchmakingResponse : GSResponse
    {
    }
}
