namespace Client.Game
{
    internal class PlayerNetworkPredictionManager
    {
    }
}
