/*
 * An open stream's path, write mode flag and underlying Stream.
 */
using System.IO;

namespace VELVEREN.IO
{
    public interface IStream
    {
        string path { get; }
        bool forWriting { get; }
        Stream stream { get; }
    }
}
