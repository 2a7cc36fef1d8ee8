namespace Client.Game
{
    internal class BotTest
    {
    }
}
