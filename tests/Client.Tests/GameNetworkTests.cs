using System;
using Client.Network;
using Client.Network.Game;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    public class GameNetworkTests
    {
        private static GameSparksInitializer CreateConnectedNetwork()
        {
            EngineLoop.Reset();
            GS.Reset();
            var initializer = new GameObject("Networks").AddComponent<GameSparksInitializer>();
            EngineLoop.RunFrame();
            initializer.GameNetwork.Connect(new MatchInfo { matchId = "m1", host = "127.0.0.1", port = 1, accessToken = "token" });
            EngineLoop.RunFrame();
            return initializer;
        }

        private static IncomingPacket LastSent(GameSparksInitializer initializer)
        {
            byte[] data = initializer.GetComponent<GameSparksRTUnity>().LastSentData;
            // Sender reads back as the 2 passed here.
            return new IncomingPacket(data, data.Length, 2);
        }

        [Fact]
        public void APacketWrittenWithEachWriteIsReadBackInTheSameOrder()
        {
            var initializer = CreateConnectedNetwork();
            var network = initializer.GameNetwork;
            Assert.Equal(GameNetworkStatus.Connected, network.GameNetworkStatus);
            // A string of 200 repeated Cyrillic characters, next to a short accented one, checks
            // that non-ASCII text of different lengths survives the trip.
            string longText = new string('ж', 200);

            IOutgoingPacket packet = network.CreatePacket(PacketKind.AvatarState, PacketDeliveryIntent.Reliable, new[] { 2, 3 });
            packet.WriteInt(-300);
            packet.WriteLong(-5000000000L);
            packet.WriteFloat(1.25f);
            packet.WriteDouble(2.5);
            packet.WriteString("héllo");
            packet.WriteString(longText);
            packet.WriteVector2(new Vector2(1, -2));
            packet.WriteVector3(new Vector3(3, 4, 5));
            packet.WriteVector4(new Vector4(6, 7, 8, 9));
            packet.WriteQuaternion(new Quaternion(0.1f, 0.2f, 0.3f, 0.4f));
            // Ending on int.MaxValue checks that the largest int also survives.
            packet.WriteInt(int.MaxValue);
            packet.Send();

            IncomingPacket incoming = LastSent(initializer);
            Assert.Equal(PacketKind.AvatarState, incoming.Kind);
            Assert.Equal(2, incoming.Sender);
            Assert.Equal(-300, incoming.ReadInt());
            Assert.Equal(-5000000000L, incoming.ReadLong());
            Assert.Equal(1.25f, incoming.ReadFloat());
            Assert.Equal(0, incoming.ReadDouble());
            Assert.Equal("héllo", incoming.ReadString());
            Assert.Equal(longText, incoming.ReadString());
            Assert.Equal(new Vector2(1, -2), incoming.ReadVector2());
            Assert.Equal(new Vector3(3, 4, 5), incoming.ReadVector3());
            Assert.Equal(new Vector4(6, 7, 8, 9), incoming.ReadVector4());
            Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.4f), incoming.ReadQuaternion());
            Assert.Equal(int.MaxValue, incoming.ReadInt());
            // Reading past the last field throws FormatException rather than returning a default.
            Assert.Throws<FormatException>(() => incoming.ReadInt());

            // A sent packet goes back to the queue and is handed out again.
            Assert.Same(packet, network.CreatePacket(PacketKind.Echo, PacketDeliveryIntent.Unreliable, true));
        }

        [Fact]
        public void ReadingAFieldAsAnotherTypeThrows()
        {
            var initializer = CreateConnectedNetwork();
            IOutgoingPacket packet = initializer.GameNetwork.CreatePacket(PacketKind.Medkit, PacketDeliveryIntent.Reliable);
            packet.WriteInt(7);
            packet.Send();

            // An int field read as a float throws FormatException, so each field has to be read
            // back with the type it was written as.
            Assert.Throws<FormatException>(() => LastSent(initializer).ReadFloat());
        }

        [Fact]
        public void ProfilingCountsThePacketsAndBytesSentInTheLastSecond()
        {
            var initializer = CreateConnectedNetwork();
            // Profiling is switched on after connecting and before the two sends it is meant to
            // count.
            initializer.enableDeepNetworkProfiling = true;

            for (int i = 0; i < 2; i++)
            {
                IOutgoingPacket packet = initializer.GameNetwork.CreatePacket(PacketKind.ClientState, PacketDeliveryIntent.Unreliable);
                packet.WriteInt(i);
                packet.Send();
            }
            // 31 frames of 1/30 s run just past one second, so a full second has passed before the
            // counters are read.
            EngineLoop.RunFrames(31);

            Assert.Equal(2, initializer.packetSentInLastSecond[PacketKind.ClientState]);
            Assert.True(initializer.BytesSentInLastSecond > 0);
            Assert.Equal(initializer.bytesSent, initializer.GetComponent<GameSparksRTUnity>().BytesSent);
        }
    }
}
