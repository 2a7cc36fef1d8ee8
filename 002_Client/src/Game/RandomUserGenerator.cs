namespace Client.Game
{
    internal static class RandomUserGenerator
    {
    }
}
