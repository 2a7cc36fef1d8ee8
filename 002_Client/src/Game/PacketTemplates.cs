namespace Client.Game
{
    internal static class PacketTemplates
    {
    }
}
