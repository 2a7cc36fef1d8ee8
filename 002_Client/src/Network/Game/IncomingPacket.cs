/*
 * Decodes one received real-time packet in protobuf wire format. The constructor checks the length
 * prefix against the bytes received, reads the header fields up to field 14 and records where the
 * payload ends. The public Read methods then consume payload fields one at a time, sharing the
 * position cursor and the expected field number in index. Callers must read fields in exactly the
 * order and types they were written, because each read checks the next key against that field
 * number and wire type.
 */
using System;
using System.Text;
using UnityEngine;

namespace Client.Network.Game {
    /// <summary>
    /// Reads one real-time packet in the layout that OutgoingBufferPacket writes: the total
    /// length, field 1 (kind), field 4 per target peer, then field 14 holding the payload, whose
    /// fields are numbered from 1 in write order. A read whose field number or wire type does not
    /// match what was written throws FormatException.
    /// </summary>
    public class IncomingPacket : IIncomingPacket {
        /// <summary>
        /// Only the first length bytes given to the constructor are read; anything after them in
        /// this array is never looked at.
        /// </summary>
        private readonly byte[] data;
        private int position;
        /// <summary>
        /// End of the payload field; every payload read is bounded by it rather than by the packet
        /// length.
        /// </summary>
        private readonly int payloadEnd;
        /// <summary>
        /// Field number the next payload read expects; ReadKey checks it and then advances it.
        /// </summary>
        private uint index = 1;

        public int        Sender       {get; private set;}
        public PacketKind Kind         {get; private set;}

        public IncomingPacket(byte[] data, int length, int sender) {
            this.data = data;
            Sender = sender;

            int end = length;
            // The prefix counts the bytes after itself: with 20 bytes received and a one-byte
            // prefix it must be 19.
            uint total = (uint)ReadVarint(end);
            if (total != length - position) {
                throw new FormatException("Packet length " + total + " does not match the " + (length - position) + " bytes received");
            }

            payloadEnd = -1;
            while (position < end) {
                byte key = ReadByte(end);
                // Header keys fit in one byte: 8 is field 1 with wire type 0 (1 << 3 | 0), 32 is
                // field 4 with wire type 0, and 114 is field 14 with wire type 2.
                if (key == 8) {
                    Kind = (PacketKind)(int)DecodeZigZag(ReadVarint(end));
                } else if (key == 32) {
                    // Target peers: the receiver has no use for them.
                    ReadVarint(end);
                } else if (key == 114) {
                    int payloadLength = (int)ReadVarint(end);
                    payloadEnd = position + payloadLength;
                    if (payloadEnd > end) {
                        throw new FormatException("Payload runs past the end of the packet");
                    }
                    // Position now sits on the first payload byte; header fields placed after
                    // field 14 are never read.
                    break;
                } else {
                    throw new FormatException("Unknown header field key " + key);
                }
            }
            // A value still at -1 means the loop reached the end without meeting field 14.
            if (payloadEnd < 0) {
                throw new FormatException("Packet has no payload field");
            }
        }

        public int ReadInt() {
            ReadKey(0);
            // The zigzag value is cast down to int, which drops any bits above 32.
            return (int)DecodeZigZag(ReadVarint(payloadEnd));
        }

        public long ReadLong() {
            ReadKey(0);
            return DecodeZigZag(ReadVarint(payloadEnd));
        }

        public float ReadFloat() {
            // Wire type 5 is a fixed four-byte value.
            ReadKey(5);
            return ReadSingle();
        }

        /// <summary>
        /// OutgoingBufferPacket.WriteDouble writes nothing, so this reads nothing and gives 0.
        /// </summary>
        public double ReadDouble() {
            return 0;
        }

        public string ReadString() {
            ReadKey(2);
            if (ReadByte(payloadEnd) != 10) {
                // ReadKey has already advanced index, so index - 1 names the field just read.
                throw new FormatException("String marker missing at field " + (index - 1));
            }
            // A length byte of 255 means the real length follows as a varint; 0 to 254 are taken
            // as they stand. For "hi" the bytes after the key are 10, 2 and then the two
            // characters.
            int length = ReadByte(payloadEnd);
            if (length == 255) {
                length = (int)ReadVarint(payloadEnd);
            }
            if (position + length > payloadEnd) {
                throw new FormatException("String runs past the end of the payload");
            }
            string value = Encoding.UTF8.GetString(data, position, length);
            position += length;
            return value;
        }

        public Vector2 ReadVector2() {
            ReadVectorHeader(8);
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector3 ReadVector3() {
            ReadVectorHeader(12);
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Vector4 ReadVector4() {
            ReadVectorHeader(16);
            return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion() {
            ReadVectorHeader(16);
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        /// <summary>
        /// A vector is a sub-message: its length, then inner field 2 with the float bytes.
        /// </summary>
        private void ReadVectorHeader(int floatBytes) {
            ReadKey(2);
            int length = (int)ReadVarint(payloadEnd);
            int start = position;
            // The inner key must be 18 (field 2, wire type 2), its length must equal floatBytes,
            // and the outer length must cover exactly those two and the floats: for a Vector3 that
            // is 1 + 1 + 12 = 14.
            if (ReadByte(payloadEnd) != 18 || (int)ReadVarint(payloadEnd) != floatBytes || length != position - start + floatBytes) {
                throw new FormatException("Field " + (index - 1) + " is not a vector of " + floatBytes + " bytes");
            }
        }

        private void ReadKey(uint wireType) {
            ulong key = ReadVarint(payloadEnd);
            // A float in field 3, for example, must carry the key 3 << 3 | 5 = 29.
            if (key != ((index << 3) | wireType)) {
                throw new FormatException("Expected field " + index + " of wire type " + wireType + " but found field " + (key >> 3) + " of wire type " + (key & 7));
            }
            index++;
        }

        private float ReadSingle() {
            // Little-endian: the first byte holds the lowest eight bits.
            int bits = ReadByte(payloadEnd) | ReadByte(payloadEnd) << 8 | ReadByte(payloadEnd) << 16 | ReadByte(payloadEnd) << 24;
            return BitConverter.Int32BitsToSingle(bits);
        }

        private ulong ReadVarint(int end) {
            ulong value = 0;
            int shift = 0;
            while (true) {
                byte b = ReadByte(end);
                // Seven bits per byte, lowest group first, and a clear top bit ends the value. The
                // bytes 172, 2 give 44 + (2 << 7) = 300.
                value |= (ulong)(b & 127) << shift;
                if ((b & 128) == 0) {
                    return value;
                }
                shift += 7;
                // A tenth byte that still sets the top bit is rejected.
                if (shift > 63) {
                    throw new FormatException("Varint too long");
                }
            }
        }

        private static long DecodeZigZag(ulong value) {
            // ZigZag maps 0, 1, 2, 3 to 0, -1, 1, -2.
            return (long)(value >> 1) ^ -(long)(value & 1);
        }

        private byte ReadByte(int end) {
            if (position >= end) {
                throw new FormatException("Read past the end of the packet");
            }
            return data[position++];
        }
    }
}
