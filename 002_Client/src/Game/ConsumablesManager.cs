namespace Client.Game
{
    internal class ConsumablesManager
    {
    }
}
