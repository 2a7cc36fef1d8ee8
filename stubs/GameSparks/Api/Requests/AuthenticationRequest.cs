// Stand-in for GameSparks.Api.Requests.AuthenticationRequest (GameSparks SDK): sign-in by user name
// and password. The backend's one record is a guest's, made by device sign-in, with no user name or
// password, so nothing matches: the details are UNRECOGNISED.
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    public class AuthenticationRequest : GSRequest<AuthenticationResponse>
    {
        public AuthenticationRequest SetUserName(string value)
        {
            return this;
        }

        public AuthenticationRequest SetPassword(string value)
        {
            return this;
        }

        protected override bool NeedsSignIn => false;

        protected override AuthenticationResponse Answer()
        {
            return Failure("DETAILS", "UNRECOGNISED");
        }
    }
}
