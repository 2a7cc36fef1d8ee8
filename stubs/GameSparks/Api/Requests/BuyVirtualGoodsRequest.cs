// Stand-in for GameSparks.Api.Requests.BuyVirtualGoodsRequest (GameSparks SDK): there is no
// catalogue, so every short code is UNRECOGNISED and nothing is bought, unless a test's own call
// (GS.SetScriptDataForTest) gave the next answer its script data.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class BuyVirtualGoodsRequest : GSRequest<BuyVirtualGoodResponse>
    {
        public BuyVirtualGoodsRequest SetShortCode(string value)
        {
            return this;
        }

        public BuyVirtualGoodsRequest SetCurrencyShortCode(string value)
        {
            return this;
        }

        public BuyVirtualGoodsRequest SetQuantity(long value)
        {
            return this;
        }

        protected override BuyVirtualGoodResponse Answer()
        {
            var scriptData = GameSparksServer.NextAnswerScriptData;
            GameSparksServer.NextAnswerScriptData = null;
            if (scriptData != null)
                return new BuyVirtualGoodResponse { ScriptData = scriptData };
            return Failure("shortCode", "UNRECOGNISED");
        }
    }
}
