// Stand-in for GameSparks.Api.Requests.BuyVirtualGoodsRequest (GameSparks SDK): there is no
// catalogue, so every short code is UNRECOGNISED and nothing is bought.
using GameSparks.Api.Responses;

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
            return Failure("shortCode", "UNRECOGNISED");
        }
    }
}
