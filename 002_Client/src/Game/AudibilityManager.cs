namespace Client.Game
{
    internal class AudibilityManager
    {
    }
}
