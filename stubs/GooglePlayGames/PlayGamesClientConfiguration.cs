// Stand-in for GooglePlayGames.BasicApi.PlayGamesClientConfiguration (Google Play Games plugin):
// the client settings, made by its Builder.
namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration(bool isRequestingAuthCode, bool isForcingRefresh)
        {
            IsRequestingAuthCode = isRequestingAuthCode;
            IsForcingRefresh = isForcingRefresh;
        }

        public bool IsRequestingAuthCode { get; }
        public bool IsForcingRefresh { get; }

        public class Builder
        {
            private bool requestAuthCode;
            private bool forceRefresh;

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                requestAuthCode = true;
                this.forceRefresh = forceRefresh;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(requestAuthCode, forceRefresh);
            }
        }
    }
}
