using System;
using System.IO;
using System.Text;

namespace VELVEREN.IO
{
    /// <summary>
    /// Writes a chunk stream that ChunkReader reads: each chunk is a uint id, an int32 payload
    /// length and the payload. Disposing flushes and closes the stream.
    /// </summary>
    public class ChunkWriter : IDisposable
    {
        private BinaryWriter _writer;

        private ChunkWriter(Stream stream)
        {
            _writer = new BinaryWriter(stream);
        }

        public static ChunkWriter CreateChunkWriter(Stream stream)
        {
            return new ChunkWriter(stream);
        }

        /// <summary>
        /// The text is stored as UTF-8.
        /// </summary>
        public void SetString(uint id, string text)
        {
            SetBytes(id, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Null bytes are written as an empty payload (a save slot without a thumbnail).
        /// </summary>
        public void SetBytes(uint id, byte[] bytes)
        {
            int length = (bytes != null) ? bytes.Length : 0;
            _writer.Write(id);
            _writer.Write(length);
            if (length != 0)
            {
                _writer.Write(bytes);
            }
        }

        public void Dispose()
        {
            _writer.Close();
        }
    }
}
