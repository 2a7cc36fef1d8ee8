// Stand-in for GameSparks.Api.Responses.ListVirtualGoodsResponse (GameSparks SDK): the catalogue's
// goods, each with shortCode, name, description and currencyCosts.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class ListVirtualGoodsResponse : GSResponse
    {
        public List<GSData> VirtualGoods { get; set; } = new List<GSData>();
    }
}
