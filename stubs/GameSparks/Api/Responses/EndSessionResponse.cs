// Stand-in for GameSparks.Api.Responses.EndSessionResponse (GameSparks SDK): the session is closed.
namespace GameSparks.Api.Responses
{
    public class EndSessionResponse : GSResponse
    {
    }
}
