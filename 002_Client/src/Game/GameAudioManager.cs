namespace Client.Game
{
    internal class GameAudioManager
    {
    }
}
