// Stand-in for GameSparks.RT.GameSparksRTUnity (GameSparks real-time SDK): a match session with no
// other peer. Connect makes the local player the only peer (id 1) on the next frame; packets sent are
// counted (PacketsSent, BytesSent, the last packet's bytes kept in LastSentData) and dropped, so none
// arrives but what a test's own call to DeliverPacketForTest hands over.
using System;
using UnityEngine;

namespace GameSparks.RT
{
    public class GameSparksRTUnity : MonoBehaviour
    {
        private const int LocalPeerId = 1;

        private Action<int> onPlayerConnect;
        private Action<int> onPlayerDisconnect;
        private Action<bool> onReady;
        private Action<RTPacket> onPacket;
        private bool connecting;

        public bool Ready { get; private set; }
        public int? PeerId { get; private set; }

        public int PacketsSent { get; private set; }
        public long BytesSent { get; private set; }
        public byte[] LastSentData { get; private set; }

        public void Configure(string host, int port, string accessToken, Action<int> onPlayerConnect,
            Action<int> onPlayerDisconnect, Action<bool> onReady, Action<RTPacket> onPacket)
        {
            this.onPlayerConnect = onPlayerConnect;
            this.onPlayerDisconnect = onPlayerDisconnect;
            this.onReady = onReady;
            this.onPacket = onPacket;
        }

        /// <summary>The session is ready on the next frame, with the local player as its only peer.</summary>
        public void Connect()
        {
            if (Ready) return;
            connecting = true;
        }

        public void Disconnect()
        {
            connecting = false;
            if (!Ready) return;
            Ready = false;
            PeerId = null;
            onPlayerDisconnect?.Invoke(LocalPeerId);
            onReady?.Invoke(false);
        }

        /// <summary>Counts the packet and drops it; answers the number of bytes taken (0 when not ready).</summary>
        public int SendRTData(int opCode, GameSparksRT.DeliveryIntent intent, byte[] data, int length)
        {
            if (!Ready) return 0;
            PacketsSent++;
            BytesSent += length;
            LastSentData = new byte[length];
            Array.Copy(data, LastSentData, length);
            return length;
        }

        /// <summary>For tests only: hands the given bytes to the session's packet listener, as a packet from peer sender arrives (only while ready).</summary>
        public void DeliverPacketForTest(int opCode, int sender, byte[] data, int length)
        {
            if (!Ready) return;
            onPacket?.Invoke(new RTPacket(opCode, sender, data, length));
        }

        private void Update()
        {
            if (!connecting) return;
            connecting = false;
            Ready = true;
            PeerId = LocalPeerId;
            onPlayerConnect?.Invoke(LocalPeerId);
            onReady?.Invoke(true);
        }

        private void OnDestroy()
        {
            Disconnect();
        }
    }
}
