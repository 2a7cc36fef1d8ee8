// Stand-in for GameSparks.Api.Requests.AccountDetailsRequest (GameSparks SDK): answers the signed-in
// player's record, its script data with the record's creation time.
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
            var scriptData = new Dictionary<string, object>(player.ScriptData);
            scriptData["created"] = new DateTimeOffset(player.Created).ToUnixTimeMilliseconds();
            return new AccountDetailsResponse
            {
                UserId = player.UserId,
                DisplayName = player.DisplayName,
                Currencies = new GSData(player.Currencies),
                VirtualGoods = new GSData(player.VirtualGoods),
                ExternalIds = new GSData(player.ExternalIds),
                ScriptData = new GSData(scriptData)
            };
        }
    }
}
