// Stand-in for GameSparks.Api.Responses.AuthenticationResponse (GameSparks SDK): the signed-in player.
namespace GameSparks.Api.Responses
{
    public class AuthenticationResponse : GSResponse
    {
        public string UserId { get; set; }
        public string AuthToken { get; set; }
    }
}
