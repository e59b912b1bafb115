/*
 * Checks the chunk stream format: a four-character id, a little-endian 32-bit length, then the
 * payload. Writes go through ChunkWriter into a MemoryStream, sometimes behind a DeflateStream.
 * Reads come back through ChunkReader or a BufferedChunkReader over it. The tests cover text and
 * binary chunks, empty payloads, truncation and the invalid chunk returned at the end.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using VELVEREN.IO;
using Xunit;

public class ChunkTests
{
    static readonly uint PREF = ChunkAccessor.CreateChunkID("PREF");
    static readonly uint SITM = ChunkAccessor.CreateChunkID("SITM");

    /// <summary>
    /// The bytes are taken only after the using block has disposed the writer; MemoryStream.ToArray
    /// still works on a closed stream.
    /// </summary>
    static byte[] Write(System.Action<ChunkWriter> write)
    {
        var ms = new MemoryStream();
        using (var writer = ChunkWriter.CreateChunkWriter(ms)) write(writer);
        return ms.ToArray();
    }

    static ChunkReader Reader(byte[] bytes)
    {
        return ChunkReader.CreateChunkReader(new MemoryStream(bytes));
    }

    [Fact]
    public void IdsAreFourAsciiCharactersLittleEndian()
    {
        // The first character is the low byte: P 0x50, R 0x52, E 0x45, F 0x46 read together as
        // 0x46455250.
        Assert.Equal(0x46455250u, PREF);
        Assert.Equal(0x4d544953u, SITM);
        // A three-character name leaves the high byte zero.
        Assert.Equal(0x004c4953u, ChunkAccessor.CreateChunkID("SIL"));
        var bytes = Write(w => w.SetString(PREF, "é"));
        // é is two UTF-8 bytes, so the length field holds 2.
        Assert.Equal(new byte[] { (byte)'P', (byte)'R', (byte)'E', (byte)'F', 2, 0, 0, 0, 0xc3, 0xa9 }, bytes);
    }

    [Fact]
    public void TextAndBinaryChunksReadBackUntilAnInvalidOne()
    {
        var bytes = Write(w => {
            w.SetString(PREF, "{\"音量\":1}");
            w.SetBytes(SITM, new byte[] { 1, 2, 3 });
            // A null payload is written as an empty chunk, which reads back valid with no bytes.
            w.SetBytes(SITM, null);
        });
        using (var reader = Reader(bytes))
        {
            var text = reader.GetNextText();
            Assert.Equal(PREF, text.id);
            Assert.Equal("{\"音量\":1}", text.text);
            var bin = reader.GetNextBinary();
            Assert.True(bin.isValid);
            Assert.Equal(new byte[] { 1, 2, 3 }, bin.bytes);
            bin = reader.GetNextBinary();
            Assert.True(bin.isValid);
            Assert.Empty(bin.bytes);
            // Past the last chunk, a binary read gives an invalid chunk and a text read a null
            // text.
            Assert.False(reader.GetNextBinary().isValid);
            Assert.Null(reader.GetNextText().text);
        }
    }

    [Fact]
    public void TruncatedChunkIsInvalid()
    {
        var bytes = Write(w => w.SetBytes(SITM, new byte[] { 1, 2, 3 }));
        // Dropping the final byte leaves the length field claiming three bytes where only two
        // remain.
        System.Array.Resize(ref bytes, bytes.Length - 1);
        using (var reader = Reader(bytes))
        {
            Assert.False(reader.GetNextBinary().isValid);
        }
    }

    [Fact]
    public void ChunksRoundTripThroughADeflateStream()
    {
        var ms = new MemoryStream();
        using (var writer = ChunkWriter.CreateChunkWriter(new DeflateStream(ms, CompressionMode.Compress)))
        {
            writer.SetString(PREF, new string('a', 5000));
            writer.SetBytes(SITM, new byte[] { 9 });
        }
        // The compressed bytes are taken from ms only after the writer's block has ended.
        var inflate = new DeflateStream(new MemoryStream(ms.ToArray()), CompressionMode.Decompress);
        using (var reader = ChunkReader.CreateChunkReader(inflate))
        {
            // The text chunk is read as binary, and its ToString gives the 5000 characters back.
            Assert.Equal(5000, reader.GetNextBinary().ToString().Length);
            Assert.Equal(new byte[] { 9 }, reader.GetNextBinary().bytes);
            Assert.False(reader.GetNextBinary().isValid);
        }
    }

    [Fact]
    public void BufferedChunkStaysUntilReleased()
    {
        uint other = ChunkAccessor.CreateChunkID("XTRA");
        var bytes = Write(w => {
            w.SetBytes(SITM, new byte[] { 1 });
            w.SetBytes(other, new byte[] { 2 });
            w.SetBytes(SITM, new byte[] { 3 });
        });
        using (var reader = Reader(bytes))
        {
            // The buffered reader keeps the current chunk until ReleaseChunk moves it on to the
            // next one.
            var buffered = BufferedChunkReader.Create(reader);
            Assert.Equal(new byte[] { 1 }, buffered.chunk.bytes);
            buffered.ReleaseChunk();
            // A reader that wants SITM leaves the other chunk alone; the next reader still sees it.
            Assert.Equal(other, buffered.chunk.id);
            Assert.Equal(other, buffered.chunk.id);
            buffered.ReleaseChunk();
            Assert.Equal(new byte[] { 3 }, buffered.chunk.bytes);
            buffered.ReleaseChunk();
            Assert.False(buffered.chunk.isValid);
        }
    }
}
