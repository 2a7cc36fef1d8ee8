// Stand-in for the VK sign-in request (a VK access token) that the project's lobby sends: the backend
// cannot check a token with VK here, so it refuses.
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    public class VkConnectRequest : GSRequest<AuthenticationResponse>
    {
        public VkConnectRequest SetAccessToken(string value)
        {
            return this;
        }

        protected override bool NeedsSignIn => false;

        protected override AuthenticationResponse Answer()
        {
            return Failure("accessToken", "NOTAUTHORIZED");
        }
    }
}
