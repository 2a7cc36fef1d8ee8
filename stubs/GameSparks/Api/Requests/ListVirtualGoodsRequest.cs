// Stand-in for GameSparks.Api.Requests.ListVirtualGoodsRequest (GameSparks SDK): the in-process
// backend has no catalogue (goods and prices are the game's rules), so the tags are NOT_FOUND.
using System.Collections.Generic;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    public class ListVirtualGoodsRequest : GSRequest<ListVirtualGoodsResponse>
    {
        public ListVirtualGoodsRequest SetTags(List<string> value)
        {
            return this;
        }

        protected override ListVirtualGoodsResponse Answer()
        {
            return Failure("tags", "NOT_FOUND");
        }
    }
}
