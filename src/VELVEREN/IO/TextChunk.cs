namespace VELVEREN.IO
{
    /// <summary>
    /// One chunk of a chunk stream as text; text is null when there was no chunk.
    /// </summary>
    public struct TextChunk
    {
        public readonly uint id;
        public readonly string text;

        public TextChunk(uint id, string text)
        {
            this.id = id;
            this.text = text;
        }
    }
}
