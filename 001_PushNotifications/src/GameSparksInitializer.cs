using System.Collections.Generic;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;

/// <summary>
/// Brings the networks up: the GameSparks lobby and the real-time game network over a
/// GameSparksRTUnity session on this object, and hands them to Main once every component of the
/// scene has woken. Each frame it runs the lobby's analytics and the game
/// network's ping, and once a second it turns the packet and byte counters into the per-second
/// figures that the debug overlay shows.
/// </summary>
public class GameSparksInitializer : MonoBehaviour
{
    /// <summary>
    /// The stack whose state Main's LobbyNetworkManager downloads; empty means none.
    /// </summary>
    [SerializeField]
    private string stateServerStack;

    [SerializeField]
    private AnalyticsSettings analyticsSettings = new AnalyticsSettings();

    /// <summary>
    /// Sent packets wait here to be configured again by the game network.
    /// </summary>
    public readonly Queue<OutgoingBufferPacket> packetQueue = new Queue<OutgoingBufferPacket>();

    /// <summary>
    /// Packets are counted per kind only while this is on.
    /// </summary>
    public bool enableDeepNetworkProfiling;

    public Dictionary<PacketKind, int> packetSentInLastSecondInternal = new Dictionary<PacketKind, int>();
    public Dictionary<PacketKind, int> packetReceiveInLastSecondInternal = new Dictionary<PacketKind, int>();
    public Dictionary<PacketKind, int> packetSentInLastSecond = new Dictionary<PacketKind, int>();
    public Dictionary<PacketKind, int> packetReceiveInLastSecond = new Dictionary<PacketKind, int>();

    public long bytesSent;
    public long bytesReceived;

    private GameSparksLobbyNetwork lobbyNetwork;
    private GameSparksGameNetwork gameNetwork;

    private float nextSecond;
    private long bytesSentAtSecond;
    private long bytesReceivedAtSecond;

    public long BytesSentInLastSecond { get; private set; }
    public long BytesReceivedInLastSecond { get; private set; }

    public int Ping
    {
        get { return gameNetwork.Ping; }
    }

    public float LastReceivePongTime
    {
        get { return gameNetwork.LastReceivePongTime; }
    }

    public ILobbyNetwork LobbyNetwork
    {
        get { return lobbyNetwork; }
    }

    public IGameNetwork GameNetwork
    {
        get { return gameNetwork; }
    }

    private void Awake()
    {
        lobbyNetwork = new GameSparksLobbyNetwork(analyticsSettings);
        gameNetwork = new GameSparksGameNetwork(this, gameObject.AddComponent<GameSparksRTUnity>(), lobbyNetwork);
        GS.Initialise();
    }

    /// <summary>
    /// Runs after every component of the scene has woken, Main included.
    /// </summary>
    private void Start()
    {
        Client.Main.InitNetworkInterfaces(lobbyNetwork, gameNetwork, stateServerStack);
    }

    private void Update()
    {
        lobbyNetwork.Update();
        gameNetwork.Update();

        if (Time.unscaledTime < nextSecond)
        {
            return;
        }
        nextSecond = Time.unscaledTime + 1;

        BytesSentInLastSecond = bytesSent - bytesSentAtSecond;
        BytesReceivedInLastSecond = bytesReceived - bytesReceivedAtSecond;
        bytesSentAtSecond = bytesSent;
        bytesReceivedAtSecond = bytesReceived;

        // The finished second's counts are shown; the shown dictionaries are emptied and take the
        // next second's counting.
        Dictionary<PacketKind, int> sent = packetSentInLastSecond;
        packetSentInLastSecond = packetSentInLastSecondInternal;
        packetSentInLastSecondInternal = sent;
        packetSentInLastSecondInternal.Clear();

        Dictionary<PacketKind, int> received = packetReceiveInLastSecond;
        packetReceiveInLastSecond = packetReceiveInLastSecondInternal;
        packetReceiveInLastSecondInternal = received;
        packetReceiveInLastSecondInternal.Clear();
    }

    private void OnDestroy()
    {
        if (gameNetwork != null)
        {
            gameNetwork.Disconnect();
        }
        GS.Disconnect();
    }
}
