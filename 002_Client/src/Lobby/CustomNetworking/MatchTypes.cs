namespace Client.Lobby.CustomNetworking
{
    /// <summary>
    /// The match types that the lobby's matchmaking takes (ILobbyNetwork.StartMatchMaking): the
    /// player's first matches are tutorial matches.
    /// </summary>
    public static class MatchTypes
    {
        public const string TutorialMatch = "TutorialMatch";
    }
}
