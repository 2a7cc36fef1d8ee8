/*
 * Checks the bytes BitPacker writes: unsigned varints in seven-bit groups, zigzag-mapped signed
 * integers, little-endian floats for vectors, length-prefixed strings, and writes that start at a
 * given offset. Packed runs one packing action over a 512-byte scratch buffer and returns only the
 * first packer.Length bytes, so each expected array must match exactly, with no trailing zeros.
 */
using System;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    public class BitPackerTests
    {
        private static byte[] Packed(Action<BitPacker> pack)
        {
            var buffer = new byte[512];
            var packer = new BitPacker(buffer);
            pack(packer);
            var result = new byte[packer.Length];
            Array.Copy(buffer, result, packer.Length);
            return result;
        }

        [Fact]
        public void VarintsZigZagAndVectorsPackToTheirBytes()
        {
            // 300 is 256 + 44. The low seven bits, 44 (0x2C), go first with the 0x80 continuation
            // bit set, which gives 0xAC; the remaining 2 follows.
            Assert.Equal(new byte[] { 0xAC, 0x02 }, Packed(p => p.PackUInt32(300)));
            Assert.Equal(new byte[] { 0x00 }, Packed(p => p.PackUInt64(0)));
            // Zigzag maps -1, 1 and -2 to 1, 2 and 3, and each of those fits in one varint byte.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03 }, Packed(p => { p.PackZInt32(-1); p.PackZInt32(1); p.PackZInt64(-2); }));
            // 1f is 0x3F800000 and -2f is 0xC0000000, and each is written low byte first.
            Assert.Equal(new byte[] { 0x00, 0x00, 0x80, 0x3F, 0x00, 0x00, 0x00, 0xC0 }, Packed(p => p.PackVector2(new Vector2(1f, -2f))));
            Assert.Equal(12, Packed(p => p.PackVector3(Vector3.one)).Length);
        }

        [Fact]
        public void StringsCarryTheirLengthAndWritesStartAtTheOffset()
        {
            Assert.Equal(new byte[] { 2, (byte)'h', (byte)'i' }, Packed(p => p.PackString("hi")));
            var longBytes = Packed(p => p.PackString(new string('a', 300)));
            // A string whose length does not fit one byte starts with 255, followed by its length
            // as a varint: 300 becomes 0xAC 0x02, as above.
            Assert.Equal(new byte[] { 255, 0xAC, 0x02 }, new[] { longBytes[0], longBytes[1], longBytes[2] });

            var buffer = new byte[8];
            // Writes begin at offset 3. Length counts the bytes written from there, and BitLength
            // counts the same in bits.
            var packer = new BitPacker(buffer, 3, 5);
            packer.PackByte(7);
            Assert.Equal(7, buffer[3]);
            Assert.Equal(1, packer.Length);
            Assert.Equal(8, packer.BitLength);
        }
    }
}
