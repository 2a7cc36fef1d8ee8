/*
 * Adds a GooglePlayService and lets one frame run, then checks that GooglePlayApi is initialised
 * but not logged in, so initialisation survives a sign-in that does not succeed.
 */
using Client.Network;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    public class GooglePlayServiceTests
    {
        [Fact]
        public void AFailedSignInStillInitialisesGooglePlayApi()
        {
            EngineLoop.Reset();
            new GameObject("GooglePlay").AddComponent<GooglePlayService>();

            EngineLoop.RunFrame();

            Assert.True(GooglePlayApi.IsInit);
            Assert.False(GooglePlayApi.IsLoggedIn);
        }
    }
}
