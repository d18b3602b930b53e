/*
 * Round-trips two records through DynamicObject.Write and Read on one in-memory stream. It pins
 * the exact bytes written, then checks that reading gives back the same id and location and uses
 * up every byte. Every call gets the same header value.
 */
using System.IO;
using Xunit;

namespace ZenriNex.DynamicObjectsEditorPro.Tests
{
    public class DynamicObjectTests
    {
        [Fact]
        public void WriteThenReadKeepsIdAndLocationInTheFileFormat()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            DynamicObject.Write(writer, new DynamicObject(7, "北京 Gate"), 0x504D4944);
            // An id of -1 is written as four 0xFF bytes, which is its two's-complement form. An
            // empty location writes a zero count and no string bytes.
            DynamicObject.Write(writer, new DynamicObject(-1, ""), 0x504D4944);
            writer.Flush();

            // Int32 id, GB2312 byte count, GB2312 bytes ("北京" is B1B1 BEA9)
            Assert.Equal(new byte[] { 7, 0, 0, 0, 9, 0, 0, 0, 0xB1, 0xB1, 0xBE, 0xA9, (byte)' ', (byte)'G', (byte)'a', (byte)'t', (byte)'e',
                0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 }, stream.ToArray());

            // Rewinds the shared stream so the reader starts at the first record.
            stream.Position = 0;
            var reader = new BinaryReader(stream);
            DynamicObject first = DynamicObject.Read(reader, 0x504D4944);
            DynamicObject second = DynamicObject.Read(reader, 0x504D4944);
            Assert.Equal(7, first.Id);
            Assert.Equal("北京 Gate", first.Location);
            Assert.Equal(-1, second.Id);
            Assert.Equal("", second.Location);
            // Position equal to length means the two reads took every written byte.
            Assert.Equal(stream.Length, stream.Position);
        }
    }
}
