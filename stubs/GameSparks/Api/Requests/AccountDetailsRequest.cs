// Stand-in for GameSparks.Api.Requests.AccountDetailsRequest (GameSparks SDK): answers the signed-in
// player's record.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class AccountDetailsRequest : GSRequest<AccountDetailsResponse>
    {
        protected override AccountDetailsResponse Answer()
        {
            var player = GameSparksServer.Player;
            long created = new DateTimeOffset(player.Created).ToUnixTimeMilliseconds();
            return new AccountDetailsResponse
            {
                UserId = player.UserId,
                DisplayName = player.DisplayName,
                Currencies = new GSData(player.Currencies),
                VirtualGoods = new GSData(player.VirtualGoods),
                ExternalIds = new GSData(player.ExternalIds),
                ScriptData = new GSData(new Dictionary<string, object> { { "created", created } })
            };
        }
    }
}
