// Stand-in for GameSparks.Api.Responses.BuyVirtualGoodResponse (GameSparks SDK): the answer to a
// purchase.
namespace GameSparks.Api.Responses
{
    public class BuyVirtualGoodResponse : GSResponse
    {
    }
}
