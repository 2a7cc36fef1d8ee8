/*
 * Write side of a packet whose Kind is read-only. It offers typed writes for numbers, strings,
 * vectors and quaternions, and two send calls, one of which is named to skip disposal.
 */
using UnityEngine;

namespace Client.Network.Game {
    public interface IOutgoingPacket {
        PacketKind Kind {get;}

        void Send();
        void SendWithoutDispose();

        void WriteInt(int value);
        void WriteLong(long value);
        void WriteFloat(float value);
        void WriteDouble(double value);
        void WriteString(string value);
        void WriteVector2(Vector2 value);
        void WriteVector3(Vector3 value);
        void WriteVector4(Vector4 value);
        void WriteQuaternion(Quaternion value);
    }
}
