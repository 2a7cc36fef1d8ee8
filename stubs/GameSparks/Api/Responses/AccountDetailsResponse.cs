// Stand-in for GameSparks.Api.Responses.AccountDetailsResponse (GameSparks SDK): the player record:
// currencies and virtual goods by short code, linked outside accounts by platform, and in ScriptData
// the record's creation time ("created", Unix milliseconds).
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class AccountDetailsResponse : GSResponse
    {
        public string UserId { get; set; }
        public string DisplayName { get; set; }
        public GSData Currencies { get; set; }
        public GSData VirtualGoods { get; set; }
        public GSData ExternalIds { get; set; }
    }
}
