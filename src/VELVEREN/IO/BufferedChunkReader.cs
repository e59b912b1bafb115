namespace VELVEREN.IO
{
    /// <summary>
    /// Keeps the current chunk of a ChunkReader until someone releases it, so a reader that finds
    /// a chunk that is not its own leaves it for the next reader.
    /// </summary>
    public class BufferedChunkReader
    {
        private ChunkReader _reader;
        private BinaryChunk _chunk;
        private bool _hasChunk;

        private BufferedChunkReader(ChunkReader reader)
        {
            _reader = reader;
        }

        public static BufferedChunkReader Create(ChunkReader reader)
        {
            return new BufferedChunkReader(reader);
        }

        /// <summary>
        /// The current chunk, read on first use; invalid past the last chunk.
        /// </summary>
        public BinaryChunk chunk
        {
            get
            {
                if (!_hasChunk)
                {
                    _chunk = _reader.GetNextBinary();
                    _hasChunk = true;
                }
                return _chunk;
            }
        }

        /// <summary>
        /// Consumes the current chunk; the next use of chunk reads the one after it.
        /// </summary>
        public void ReleaseChunk()
        {
            _hasChunk = false;
        }
    }
}
