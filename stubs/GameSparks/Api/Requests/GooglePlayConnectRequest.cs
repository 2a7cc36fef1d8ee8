// Stand-in for GameSparks.Api.Requests.GooglePlayConnectRequest (GameSparks SDK): sign-in with a
// Google Play server auth code. The backend cannot check a code with Google here, so it refuses.
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    public class GooglePlayConnectRequest : GSRequest<AuthenticationResponse>
    {
        public GooglePlayConnectRequest SetCode(string value)
        {
            return this;
        }

        protected override bool NeedsSignIn => false;

        protected override AuthenticationResponse Answer()
        {
            return Failure("code", "NOTAUTHORIZED");
        }
    }
}
