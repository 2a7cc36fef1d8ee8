using Client.Network.Game;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The packets that several places send, written the one way the server reads them. World
    /// positions travel relative to the map's offset.
    /// </summary>
    internal static class PacketTemplates
    {
        internal static void WriteWorldPosition(IOutgoingPacket packet, Vector3 position, Vector3 mapOffset)
        {
            packet.WriteVector3(position - mapOffset);
        }

        internal static Vector3 ReadWorldPosition(IIncomingPacket packet, Vector3 mapOffset)
        {
            return packet.ReadVector3() + mapOffset;
        }

        /// <summary>
        /// A hit on a player's avatar: shooter, victim, weapon, then the damage shifted left by
        /// one with the buff flag in bit 0.
        /// </summary>
        internal static void SendHitPacket(IGameNetwork gameNetwork, int shooterId, int victimInstance, int weaponId,
            int damage, bool buffApplied)
        {
            IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.AvatarHit, PacketDeliveryIntent.UnreliableSequenced);
            packet.WriteInt(shooterId);
            packet.WriteInt(victimInstance);
            packet.WriteInt(weaponId);
            packet.WriteInt((damage << 1) | (buffApplied ? 1 : 0));
            packet.Send();
        }

        /// <summary>
        /// A bot of this client hit a player: victim, bot, weapon, the damage shifted left by one
        /// with the buff flag in bit 0, and the armour piercing (percent).
        /// </summary>
        internal static void SendBotHitPacket(IGameNetwork gameNetwork, int victimInstance, int shooterId, int damage,
            int armorPiercing, int weaponId, bool buffApplied)
        {
            IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.BotHit, PacketDeliveryIntent.UnreliableSequenced);
            packet.WriteInt(victimInstance);
            packet.WriteInt(shooterId);
            packet.WriteInt(weaponId);
            packet.WriteInt((damage << 1) | (buffApplied ? 1 : 0));
            packet.WriteInt(armorPiercing);
            packet.Send();
        }

        /// <summary>
        /// The vehicle this client drives hit something at the given speed.
        /// </summary>
        internal static void SendVehicleCollisionPacket(IGameNetwork gameNetwork, int vehicleId, float magnitude)
        {
            IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.VehicleCollision,
                PacketDeliveryIntent.UnreliableSequenced);
            packet.WriteInt(vehicleId);
            packet.WriteFloat(magnitude);
            packet.Send();
        }
    }
}
