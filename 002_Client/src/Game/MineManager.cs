namespace Client.Game
{
    internal class MineManager
    {
    }
}
