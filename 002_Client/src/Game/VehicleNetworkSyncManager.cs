namespace Client.Game
{
    internal class VehicleNetworkSyncManager
    {
    }
}
