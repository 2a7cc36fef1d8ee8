/*
 * Read side of a received packet: the sender id plus typed reads for numbers, strings, vectors and
 * quaternions.
 */
using UnityEngine;

namespace Client.Network.Game {
    public interface IIncomingPacket {
        int        Sender       {get; }

        int        ReadInt();
        long       ReadLong();
        float      ReadFloat();
        double     ReadDouble();
        string     ReadString();
        Vector2    ReadVector2();
        Vector3    ReadVector3();
        Vector4    ReadVector4();
        Quaternion ReadQuaternion();
    }
}
