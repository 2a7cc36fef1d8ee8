namespace Client.Game
{
    internal class FogOfWarManager
    {
    }
}
