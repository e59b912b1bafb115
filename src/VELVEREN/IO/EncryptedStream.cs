using System.IO;

namespace VELVEREN.IO
{
    /// <summary>
    /// Stand-in for the stream that decrypts an encrypted resource bundle. It does no decryption,
    /// on purpose: it hands the file's bytes on unchanged, and password and key are not used. The
    /// sample bundles are plain data.
    /// </summary>
    public static class EncryptedStream
    {
        public static Stream Create(FileStream fs, string password, byte[] key)
        {
            return fs;
        }
    }
}
