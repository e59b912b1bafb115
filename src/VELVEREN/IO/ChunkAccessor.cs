namespace VELVEREN.IO
{
    /// <summary>
    /// Chunk ids.
    /// </summary>
    public static class ChunkAccessor
    {
        /// <summary>
        /// Packs up to four ASCII characters little-endian: "PREF" gives 0x46455250, and a
        /// shorter tag is padded with zero bytes ("SIL" gives 0x004c4953).
        /// </summary>
        public static uint CreateChunkID(string text)
        {
            uint id = 0;
            int count = (text.Length < 4) ? text.Length : 4;
            for (int i = 0; i < count; ++i)
            {
                id |= (uint)(byte)text[i] << (8 * i);
            }
            return id;
        }

        public static void SetId(uint value, ref uint id)
        {
            id = value;
        }
    }
}
