/*
 * Adds reading and writing of byte arrays and closing to a stream description.
 */
namespace VELVEREN.IO
{
    public interface IStreamAccessor : IStream
    {
        int ReadBytes(ref byte[] bytes, int size);
        int ReadBytes(byte[] bytes);
        void WriteBytes(byte[] bytes, int offset, int length);
        void WriteBytes(byte[] bytes);
        void Close();
    }
}
