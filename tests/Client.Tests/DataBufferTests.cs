/*
 * Tests for DataBuffer, a fixed-capacity byte buffer that writes primitives and strings big-endian
 * and reads them back from a byte array. Each test writes into a buffer of a given capacity, takes
 * ToArray, and reads the result with a second DataBuffer over those bytes. Reads and writes that
 * would cross the end are expected to throw EndOfStreamException.
 */
using System.IO;
using System.Linq;
using Quavolia.Common.Network;
using Xunit;

namespace Client.Tests
{
    public class DataBufferTests
    {
        [Fact]
        public void PrimitivesAreWrittenBigEndianAndReadBack()
        {
            DataBuffer buffer = new DataBuffer(32);
            buffer.Write(0x01020304);
            buffer.Write((short)0x0506);
            buffer.Write(0x0708090A0B0C0D0EL);
            buffer.Write(true);
            buffer.Write('A');
            buffer.Write(1.5f);
            buffer.Write(-2.25);

            // ToArray holds only the written bytes, 4+2+8+1+2+4+8 = 29 of the 32 capacity. The
            // first 21 cover everything but the double, with the char taking two bytes and the
            // bool one.
            byte[] bytes = buffer.ToArray();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 1, 0, 65, 0x3F, 0xC0, 0, 0 }, bytes.Take(21));
            Assert.Equal(29, bytes.Length);

            DataBuffer reader = new DataBuffer(bytes);
            Assert.Equal(0x01020304, reader.ReadInt32());
            Assert.Equal(0x0506, reader.ReadInt16());
            Assert.Equal(0x0708090A0B0C0D0EL, reader.ReadInt64());
            Assert.True(reader.ReadBool());
            Assert.Equal('A', reader.ReadChar());
            Assert.Equal(1.5f, reader.ReadSingle());
            Assert.Equal(-2.25, reader.ReadDouble());
            // All 29 bytes were read back exactly, so one more byte lies past the end.
            Assert.Throws<EndOfStreamException>(() => reader.ReadByte());
        }

        [Fact]
        public void StringsAreLengthPrefixedUtf8AndNullIsFFFF()
        {
            DataBuffer buffer = new DataBuffer(16);
            buffer.Write("hé");
            buffer.Write((string)null);
            buffer.Write(string.Empty);

            // Each string gets a two-byte big-endian length and then its UTF-8 bytes. "hé" is 3
            // bytes, so its prefix is 0,3; null is written as length FFFF, and the empty string as
            // length 0 with no bytes after it.
            Assert.Equal(new byte[] { 0, 3, 0x68, 0xC3, 0xA9, 0xFF, 0xFF, 0, 0 }, buffer.ToArray());
            DataBuffer reader = new DataBuffer(buffer.ToArray());
            Assert.Equal("hé", reader.ReadString());
            Assert.Null(reader.ReadString());
            Assert.Equal(string.Empty, reader.ReadString());
        }

        [Fact]
        public void ReadsAndWritesPastTheEndThrow()
        {
            DataBuffer reader = new DataBuffer(new byte[] { 0, 5, 0x61, 0x62 });
            // The prefix claims 5 bytes but only 2 follow. The failed read leaves Position at 0,
            // so ReadInt64 also starts at 0 and finds only 4 of its 8 bytes.
            Assert.Throws<EndOfStreamException>(() => reader.ReadString());
            Assert.Equal(0, reader.Position);
            Assert.Throws<EndOfStreamException>(() => reader.ReadInt64());

            DataBuffer writer = new DataBuffer(3);
            // With capacity 3, a 4-byte int and "ab" (a 2-byte prefix plus 2 bytes) both overflow,
            // while the 2-byte short written next still fits.
            Assert.Throws<EndOfStreamException>(() => writer.Write(1));
            Assert.Throws<EndOfStreamException>(() => writer.Write("ab"));
            writer.Write((short)1);
            Assert.Throws<EndOfStreamException>(() => new DataBuffer(writer.ToArray()).ReadInt32());
        }
    }
}
