namespace Client.Network.Responses.Lobby {
    /// <summary>
    /// Answer to the request of the same name; error tells whether it failed.
    /// </summary>
    public class GetWeeklyEventRewardResponse : Response {
    }
}
