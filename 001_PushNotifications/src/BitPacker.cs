using System.Text;
using UnityEngine;

public class BitPacker
{
    /// <summary>
    /// Leaves the buffer null, so an EmptyPacker needs Reset with a buffer before any Pack call.
    /// </summary>
    BitPacker() { }

    public BitPacker(byte[] buf, int offset, int len)
    {
        Reset(buf, offset, len);
    }

    public BitPacker(byte[] buf)
    {
        Reset(buf);
    }

    public void Reset(byte[] buf)
    {
        buffer = buf;

        this.offset = 0;
        bytePos     = 0;

        this.length = buf.Length;
    }

    public void Reset(byte[] buf, int offset, int len)
    {
        this.buffer = buf;

        this.offset = offset;
        // Writing starts at offset, and Length counts only bytes written past it.
        bytePos     = offset;

        this.length = len;
    }

    /// <summary>
    /// Reuses the current buffer while moving the write window.
    /// </summary>
    public void Reset(int offset, int len)
    {
        this.offset = offset;
        this.bytePos = offset;

        this.length = len;
    }

    public void PackByte(byte val)
    {
        // There is no check against length, so writing past the end of the buffer throws.
        buffer[bytePos++] = val;
    }

    public void PackUInt32(uint val)
    {
        byte tmp;
        while (true)
        {
            // Varint with 7 bits per byte and the high bit set while more bytes follow, e.g. 300
            // gives 0xAC 0x02.
            tmp = (byte)(val & 127);
            val >>= 7;

            if (val != 0)
            {
                tmp |= 128;
                PackByte(tmp);
            }
            else
            {
                break;
            }
        }
        PackByte(tmp);
    }

    // NOTE: ZigZag encode this value
    public void PackZInt32(int val)
    {
        // ZigZag maps -1 to 1, 1 to 2 and -2 to 3, so small negative values stay short.
        PackUInt32((uint)((val << 1) ^ (val >> 31)));
    }

    // NOTE: ZigZag encode this value
    public void PackZInt64(long val)
    {
        PackUInt64((ulong)((val << 1) ^ (val >> 63)));
    }

    public void PackUInt64(ulong val)
    {
        byte tmp;

        while (true)
        {
            tmp = (byte)(val & 127);
            val >>= 7;

            if (val != 0)
            {
                tmp |= 128;
                PackByte(tmp);
            }
            else
            {
                break;
            }
        }

        PackByte(tmp);
    }

    public void PackSingle(float val)
    {
        unsafe {
            // this is unsafe because it treats the 4 bytes
            // of the float as if they were an unsigned 32 bit
            // value. The upshot of this is though that we
            // dont have to do any conversion.
            uint bits = *(uint*)&val;

            // Little-endian byte order is written regardless of platform.
            PackByte((byte)bits);
            PackByte((byte)(bits >> 8));
            PackByte((byte)(bits >> 16));
            PackByte((byte)(bits >> 24));
        }
    }

    /// <summary>
    /// The size argument is not used here.
    /// </summary>
    public void PackString(string val, int size = DefaultStringBits)
    {
        byte[] strBytes = Encoding.UTF8.GetBytes(val);
        int ulen = strBytes.Length;

        // Lengths of 255 or more write a 255 marker followed by a varint length; shorter lengths
        // take one byte.
        if (ulen >= 255)
        {
            PackByte(255);
            PackUInt32((uint)ulen);
        }
        else
        {
            PackByte((byte)ulen);
        }

        for (int ii = 0; ii < ulen; ii++)
            PackByte(strBytes[ii]);
    }

    public void PackQuaternion(Quaternion val)
    {
        PackSingle(val.x);
        PackSingle(val.y);
        PackSingle(val.z);
        PackSingle(val.w);
    }

    public void PackVector3(Vector3 val)
    {
        PackSingle(val.x);
        PackSingle(val.y);
        PackSingle(val.z);
    }

    public void PackVector2(Vector2 val)
    {
        PackSingle(val.x);
        PackSingle(val.y);
    }

    /// <summary>
    /// Copy a block of bytes into our internal buffer, note that we only 
    /// copy into whole byte offsets in our internal buffer. That is we 
    /// dont use the notions of bit offset and bit length to copy the 
    /// block. If that is what you wanted to do it would be better to 
    /// pack bits into a new BitPacker and then calling PackBlock with 
    /// the new packers internal buffer.
    /// </summary>
    public void PackBlock(byte[] block, int blockOfs, int bytes)
    {
        // The copy goes to a whole-byte position, and bytePos advances by the byte count.
        System.Buffer.BlockCopy(block, blockOfs, buffer, bytePos, bytes);
        bytePos += bytes;
    }

    public int Length
    {
        get
        {
            return bytePos - offset;
        }
    }

    public int BitLength
    {
        get
        {
            // Always a whole number of bytes times 8, since writes never split a byte.
            return (bytePos - offset) * 8;
        }
    }

    public static BitPacker EmptyPacker
    {
        get
        {
            return new BitPacker();
        }
    }

    byte[] buffer;
    int length;

    public int offset;
    int bytePos;
    public const int DefaultStringBits = 512;
}
