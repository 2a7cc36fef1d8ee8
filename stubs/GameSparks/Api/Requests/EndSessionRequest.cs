// Stand-in for GameSparks.Api.Requests.EndSessionRequest (GameSparks SDK): signs the player out; the
// record is kept.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class EndSessionRequest : GSRequest<EndSessionResponse>
    {
        protected override EndSessionResponse Answer()
        {
            GameSparksServer.SignOut();
            return new EndSessionResponse();
        }
    }
}
