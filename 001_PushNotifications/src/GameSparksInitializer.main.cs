/// <summary>
/// The hand-over to Main, kept apart so that GameSparksInitializer builds before Main's cluster
/// does: this file compiles with Main.
/// </summary>
public partial class GameSparksInitializer
{
    partial void InitNetworkInterfaces()
    {
        Client.Main.InitNetworkInterfaces(lobbyNetwork, gameNetwork, stateServerStack);
    }
}
