using System;
using System.IO;

namespace VELVEREN.IO
{
    /// <summary>
    /// Reads a chunk stream, in which each chunk is a uint id, an int32 payload length and the
    /// payload. Disposing closes the stream.
    /// </summary>
    public class ChunkReader : IDisposable
    {
        private BinaryReader _reader;

        private ChunkReader(Stream stream)
        {
            _reader = new BinaryReader(stream);
        }

        public static ChunkReader CreateChunkReader(Stream stream)
        {
            return new ChunkReader(stream);
        }

        /// <summary>
        /// Past the last chunk, or on a chunk cut short, the chunk is invalid.
        /// </summary>
        public BinaryChunk GetNextBinary()
        {
            try
            {
                uint id = _reader.ReadUInt32();
                int length = _reader.ReadInt32();
                byte[] bytes = _reader.ReadBytes(length);
                if (bytes.Length == length)
                {
                    return new BinaryChunk(id, bytes);
                }
            }
            catch (EndOfStreamException)
            {
            }
            return new BinaryChunk();
        }

        /// <summary>
        /// The next chunk as UTF-8 text; text is null past the last chunk.
        /// </summary>
        public TextChunk GetNextText()
        {
            BinaryChunk chunk = GetNextBinary();
            return new TextChunk(chunk.id, chunk.ToString());
        }

        public void Dispose()
        {
            _reader.Close();
        }
    }
}
