// Stand-in for GameSparks.Api.Requests.DeviceAuthenticationRequest (GameSparks SDK): guest sign-in by
// device id; the backend makes the player record when it has none for this device.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class DeviceAuthenticationRequest : GSRequest<AuthenticationResponse>
    {
        private string deviceId;

        public DeviceAuthenticationRequest SetDeviceId(string value)
        {
            deviceId = value;
            return this;
        }

        protected override bool NeedsSignIn => false;

        protected override AuthenticationResponse Answer()
        {
            if (string.IsNullOrEmpty(deviceId))
                return Failure("deviceId", "REQUIRED");
            GameSparksServer.SignInDevice(deviceId);
            var player = GameSparksServer.Player;
            return new AuthenticationResponse { UserId = player.UserId, AuthToken = player.AuthToken };
        }
    }
}
