namespace Client.Game
{
    internal class SinglePlayerGameManger : GameManager
    {
    }
}
