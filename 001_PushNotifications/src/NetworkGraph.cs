/*
 * Shows a network monitor overlay that is toggled by holding Escape for more than a second. While
 * it is on, each frame it plots ping and the time since the last pong through GraphManager, writes
 * the bytes sent and received in the last second, and rebuilds one text row per packet kind from
 * the GameSparksInitializer counters. Turning it on sets enableDeepNetworkProfiling on the
 * initializer, which controls whether OutgoingBufferPacket counts packets per kind. Turning it off
 * clears that flag and destroys the overlay.
 */
using System.Collections.Generic;
using Client;
using Client.Network.Game;
using UnityEngine;
using UnityEngine.UI;

public class NetworkGraph : MonoBehaviour
{
    private GameSparksInitializer gameSparksInitializer;

    private const string pingGraph = "PingGraph";
    private const string elapsedWithLastPongTimeGraph = "ElapsedWithPongGraph";

    private bool isMonitorEnabled = false;
    private float pressedTime = 0;

    /// <summary>
    /// Pong time seen when the ping graph was last plotted. Comparing against it adds one ping
    /// sample per new pong instead of one per frame.
    /// </summary>
    private float lastReceivedPongTime;

    private GameObject networkCanvas;
    private Text sendBytes;
    private Text receiveBytes;
    private GameObject sendPacketItem;
    private GameObject receivePacketItem;

    /// <summary>
    /// Row clones made by the previous frame; they are destroyed and rebuilt every frame.
    /// </summary>
    private List<GameObject> packetItems = new List<GameObject>();

    private void OnDestroy()
    {
        if (isMonitorEnabled)
        {
            isMonitorEnabled = false;
            DestroyObjects();
        }
    }

	void Update ()
    {
        // Hold time uses unscaled time, so the toggle still works when timeScale is zero;
        // releasing the key resets it. Holding for 2.1 s toggles twice, because the counter
        // restarts after each toggle.
        if (Input.GetKey(KeyCode.Escape))
        {
            pressedTime += Time.unscaledDeltaTime;   
        }
        else
        {
            pressedTime = 0;
        }

        if (pressedTime > 1)
        {
            pressedTime = 0;
            isMonitorEnabled = !isMonitorEnabled;

            if (isMonitorEnabled)
            {
                CreateObjects();
            }
            else
            {
                DestroyObjects();
            }
        }

        if (!isMonitorEnabled)
        {
            return;
        }

        // The graph area is sized from the screen. On 1920x1080 it is 576x162 at x 1152, y 75.6,
        // and the second graph sits one graph height plus 10 below it.
        float graphWidth = 0.3f * Screen.width;
        float graphHeight = 0.15f * Screen.height;
        float graphPositionX = 0.6f * Screen.width;
        float graphPositionY = 0.07f * Screen.height;
        
        Rect rectangle = new Rect(graphPositionX, graphPositionY, graphWidth, graphHeight);

        if (gameSparksInitializer == null)
        {
            gameSparksInitializer = FindObjectOfType<GameSparksInitializer>();
        }
        else
        {
            gameSparksInitializer.enableDeepNetworkProfiling = true;
        }

        if (GraphManager.Graph != null)
        {
            if (!lastReceivedPongTime.Equals(gameSparksInitializer.LastReceivePongTime))
            {
                GraphManager.Graph.Plot(pingGraph, gameSparksInitializer.Ping, Color.cyan, rectangle);
                lastReceivedPongTime = gameSparksInitializer.LastReceivePongTime;
            }

            rectangle.position = new Vector2(rectangle.position.x, rectangle.position.y + graphHeight + 10);
            // The time since the last pong is multiplied by 1000, so a gap of 0.25 plots as 250.
            // Unlike the ping graph, this one is fed every frame.
            GraphManager.Graph.Plot(elapsedWithLastPongTimeGraph, (Time.unscaledTime - gameSparksInitializer.LastReceivePongTime) * 1000, Color.red, rectangle);
        }

        sendBytes.text = gameSparksInitializer.BytesSentInLastSecond.ToString();
        receiveBytes.text = gameSparksInitializer.BytesReceivedInLastSecond.ToString();

        foreach (GameObject go in packetItems)
        {
            Destroy(go);
        }
        packetItems.Clear();

        foreach (var item in gameSparksInitializer.packetSentInLastSecond)
        {
            // Clones of the hidden template are placed under the template's own parent and
            // activated, one per dictionary entry, each showing its key and value.
            GameObject packetItem = Instantiate(sendPacketItem, sendPacketItem.transform.parent, false);
            packetItem.SetActive(true);
            packetItem.GetComponent<Text>().text = item.Key + " " + item.Value;
            packetItems.Add(packetItem);
        }

        foreach (var item in gameSparksInitializer.packetReceiveInLastSecond)
        {
            GameObject packetItem = Instantiate(receivePacketItem, receivePacketItem.transform.parent, false);
            packetItem.SetActive(true);
            packetItem.GetComponent<Text>().text = item.Key + " " + item.Value;
            packetItems.Add(packetItem);
        }
    }

    private void CreateObjects()
    {
        networkCanvas = Instantiate(Resources.Load<GameObject>("Prefabs/UI/NetworkCanvas"));
        sendBytes = networkCanvas.transform.Find<Text>("Send/Bytes");
        receiveBytes = networkCanvas.transform.Find<Text>("Receive/Bytes");

        sendPacketItem = networkCanvas.transform.Find("Send/PacketsList/Item").gameObject;
        receivePacketItem = networkCanvas.transform.Find("Receive/PacketsList/Item").gameObject;

        // Templates are hidden so that only the clones made in Update appear in the lists.
        sendPacketItem.SetActive(false);
        receivePacketItem.SetActive(false);
    }

    /// <summary>
    /// Clears the profiling flag, destroys the overlay and resets the data of both graphs. The row
    /// clones sit under the canvas, so destroying the canvas removes them too.
    /// </summary>
    private void DestroyObjects()
    {
        if (gameSparksInitializer != null)
        {
            gameSparksInitializer.enableDeepNetworkProfiling = false;
        }

        if (networkCanvas != null)
        {
            Destroy(networkCanvas);
            networkCanvas = null;
        }

        GraphManager.Graph.Reset(pingGraph);
        GraphManager.Graph.Reset(elapsedWithLastPongTimeGraph);
    }
}
