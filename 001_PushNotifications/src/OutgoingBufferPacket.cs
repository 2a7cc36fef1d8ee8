/*
 * Builds one real-time message for GameSparks RT in three stages. Write calls append numbered
 * fields to a payload buffer, PrepareBuffer wraps that payload in an envelope carrying the kind,
 * the target peers and the payload length, and SendData passes the envelope to
 * GameSparksRTUnity.SendRTData. Configure must be called before the writes, because it resets the
 * field index, the payload packer and the cached envelope. Sent byte totals are recorded on the
 * shared GameSparksInitializer, and so are per-kind packet counts when deep profiling is enabled
 * there.
 */
using Client.Network.Game;
using GameSparks.RT;
using UnityEngine;

public class OutgoingBufferPacket : IOutgoingPacket
{
	public PacketKind Kind
	{
        get
        {
            return kind;
        }
    }

    private PacketKind kind;
    private GameSparksRT.DeliveryIntent deliveryIntent;

    private GameSparksRTUnity rt;
    private GameSparksInitializer gs;
    
    // packet
    private BitPacker packer;
    // each vector (or quaternion) packet
    private BitPacker vectorPacker;
    // all packet including kind, player, etc.
    private BitPacker dataPacker;
    
    // buffers
    private byte[] buffer = new byte[2048];
    private byte[] vectorBuffer = new byte[128];
    private byte[] dataBuffer = new byte[2048];

    /// <summary>
    /// Set once the envelope is built. Later sends of the same packet reuse dataBuffer until
    /// Configure clears the flag, so writes made after the first send are not transmitted.
    /// </summary>
    private bool bufferReady = false;

    /// <summary>
    /// Next field number; each Write call takes one and increments it.
    /// </summary>
    private uint index = 1;

    // sending configuration
    private bool sendAll;
    private int[] targetPeers;

    public OutgoingBufferPacket(GameSparksInitializer gs) 
    {
        this.gs = gs;

        packer = new BitPacker(buffer);
        dataPacker = new BitPacker(dataBuffer);
        vectorPacker = new BitPacker(vectorBuffer);
    }

    public void Configure(PacketKind kind, GameSparksRT.DeliveryIntent deliveryIntent, GameSparksRTUnity rt, bool sendAll, int[] targetPeers)
    {
        this.rt = rt;

        // index 0 is not allowed
        this.index = 1;

        this.kind = kind;
        this.deliveryIntent = deliveryIntent;
        this.sendAll = sendAll;
        this.targetPeers = targetPeers;

        this.bufferReady = false;

        packer.Reset(buffer);
    }

    /// <summary>
    /// Same as Send, except that the packet is not enqueued on gs.packetQueue afterwards.
    /// </summary>
    public void SendWithoutDispose()
    {
        SendData();

        if (gs.enableDeepNetworkProfiling)
        {
            int count;
            if (!gs.packetSentInLastSecondInternal.TryGetValue(kind, out count))
            {
                count = 0;
            }
            // Read-then-write on the per-kind counter, so the first packet of a kind stores 1.
            gs.packetSentInLastSecondInternal[kind] = count + 1;
        }
    }

    public void Send() 
    {
        SendData();

        if (gs.enableDeepNetworkProfiling)
        {
            int count;
            if (!gs.packetSentInLastSecondInternal.TryGetValue(kind, out count))
            {
                count = 0;
            }
            gs.packetSentInLastSecondInternal[kind] = count + 1;
        }

        // Enqueued only after the data has gone out and been counted.
        gs.packetQueue.Enqueue(this);
    }

    private void SendData() 
    {
        PrepareBuffer();
        // The byte count returned by SendRTData is added to the shared gs.bytesSent total.
        gs.bytesSent += rt.SendRTData((int)kind, deliveryIntent, dataBuffer, dataPacker.Length);
    }

    /// <summary>
    /// Layout: the total length, then field 1 (kind), then field 4 once per target peer (or one 0
    /// entry when targetPeers is null), then field 14 holding the payload.
    /// </summary>
    private void PrepareBuffer() 
    {
        if (bufferReady) return;

        // The total must come before the fields it measures. GetTotalSize therefore packs the
        // header once only to learn its length, and the header is then packed again for real after
        // the reset.
        uint total = (uint)GetTotalSize();

        dataPacker.Reset(dataBuffer);

        dataPacker.PackUInt32(total);

        // Field 1 (mandatory) - payload kind
        dataPacker.PackByte(8);
        dataPacker.PackZInt32((int)kind);

        // With sendAll, no peer entries are written at all. Otherwise there is one entry per
        // target id, so targets {2, 5} produce two field 4 entries.
        if (!sendAll)
        {
            if (targetPeers == null)
            {
                // Field 4 (optional) - peers sent to - SELF
                dataPacker.PackByte(32);
                dataPacker.PackUInt64(0);
            }
            else
            {
                foreach (int peerId in targetPeers)
                {
                    // Field 4 (optional) - peers sent to
                    dataPacker.PackByte(32);
                    dataPacker.PackUInt64((ulong)peerId);
                }
            }
        }

        // Field 14 (mandatory) - data
        dataPacker.PackByte(114);
        dataPacker.PackUInt32((uint)packer.Length);
        dataPacker.PackBlock(buffer, 0, packer.Length);  // Store payload

        bufferReady = true;
    }

    /// <summary>
    /// Packs the same header as PrepareBuffer into dataBuffer, leaving out the total and the
    /// payload bytes, and adds the payload length. If the header takes 4 bytes and the payload 10,
    /// it returns 14; the total's own bytes are not included. Any change to the header layout must
    /// be made in both methods.
    /// </summary>
    private int GetTotalSize() 
    {
        dataPacker.Reset(dataBuffer);
        // Field 1 (mandatory) - payload kind
        dataPacker.PackByte(8);
        dataPacker.PackZInt32((int)kind);

        if (!sendAll)
        {
            if (targetPeers == null)
            {
                // Field 4 (optional) - peers sent to - SELF
                dataPacker.PackByte(32);
                dataPacker.PackUInt64(0);
            }
            else
            {
                foreach (int peerId in targetPeers)
                {
                    // Field 4 (optional) - peers sent to
                    dataPacker.PackByte(32);
                    dataPacker.PackUInt64((ulong)peerId);
                }
            }
        }

        // Field 14 (mandatory) - data
        dataPacker.PackByte(114);
        dataPacker.PackUInt32((uint)packer.Length);

        return dataPacker.Length + packer.Length;
    }

    // Pack fields
    public void WriteInt(int value)
    {
        // A field key puts the field number above three low bits. Here those bits are 0, so the
        // third field gets key 3 << 3 = 24.
        packer.PackUInt32(index++ << 3);
        packer.PackZInt64(value);
    }

    /// <summary>
    /// Uses the same key layout and packing as WriteInt, so equal values written by either method
    /// produce the same bytes.
    /// </summary>
    public void WriteLong(long value)
    {
        packer.PackUInt32(index++ << 3);
        packer.PackZInt64(value);
    }

    public void WriteFloat(float value)
    {
        // Low bits 5 set the float apart. Written as the third field, its key is (3 << 3) | 5 =
        // 29.
        packer.PackUInt32((index++ << 3) | 5);
        packer.PackSingle(value);
    }

    public void WriteDouble(double value)
    {
    }

    public void WriteString(string value)
    {
        // Low bits 2 are shared by strings and vectors, whose content is preceded by further
        // bytes.
        packer.PackUInt32((index++ << 3) | 2);
        packer.PackByte(10);
        packer.PackString(value, BitPacker.DefaultStringBits);
    }

    /// <summary>
    /// The vector is packed as a nested block in vectorBuffer, then the block's length and bytes
    /// are appended to the payload. The declared size 8 is two four-byte floats; 12 and 16 in the
    /// methods below are three and four.
    /// </summary>
    public void WriteVector2(Vector2 value)
    {
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18);
        vectorPacker.PackUInt32(8);
        vectorPacker.PackVector2(value);
        packer.PackUInt32((uint)vectorPacker.Length);
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }

    public void WriteVector3(Vector3 value)
    {
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18);
        vectorPacker.PackUInt32(12);
        vectorPacker.PackVector3(value);
        packer.PackUInt32((uint)vectorPacker.Length);
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }

    /// <summary>
    /// No four-component packer is used, so x, y and z go through PackVector3 and w follows as a
    /// single float, filling the declared 16.
    /// </summary>
    public void WriteVector4(Vector4 value)
    {
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18);
        vectorPacker.PackUInt32(16);
        vectorPacker.PackVector3(value);
        vectorPacker.PackSingle(value.w);
        packer.PackUInt32((uint)vectorPacker.Length);
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }

    public void WriteQuaternion(Quaternion value)
    {
        packer.PackUInt32((index++ << 3) | 2);
        vectorPacker.Reset(vectorBuffer);
        vectorPacker.PackByte(18);
        vectorPacker.PackUInt32(16);
        vectorPacker.PackQuaternion(value);
        packer.PackUInt32((uint)vectorPacker.Length);
        packer.PackBlock(vectorBuffer, 0, vectorPacker.Length);
    }
}
