namespace Client.Game
{
    internal class BushManager
    {
    }
}
