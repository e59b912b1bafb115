using System.Text;

namespace VELVEREN.IO
{
    /// <summary>
    /// One chunk of a chunk stream as bytes. The default value (no bytes) is the invalid chunk
    /// that reading past the last chunk gives.
    /// </summary>
    public struct BinaryChunk
    {
        public readonly uint id;
        public readonly byte[] bytes;

        public BinaryChunk(uint id, byte[] bytes)
        {
            this.id = id;
            this.bytes = bytes;
        }

        public bool isValid
        {
            get { return bytes != null; }
        }

        /// <summary>
        /// The payload as UTF-8 text, null for the invalid chunk.
        /// </summary>
        public override string ToString()
        {
            return (bytes != null) ? Encoding.UTF8.GetString(bytes) : null;
        }
    }
}
