/*
 * Compresses and decompresses byte arrays as GZip using SharpZipLib, with UTF-8 string wrappers
 * built on the byte methods. Compression writes everything through a gzip stream over a memory
 * buffer. Decompression copies the gzip input into a second buffer in 4096-byte chunks.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace TorvaRa.Networking
{
    public static class CompressionUtils
    {
        public static byte[] Compress(string value)
        {
            return Compress(Encoding.UTF8.GetBytes(value));
        }

        public static string DecompressToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(DecompressToBytes(bytes));
        }

        public static byte[] Compress(byte[] bytes)
        {
            using (var ms = new MemoryStream())
            {
                // The gzip stream is disposed before ToArray so that its trailer is finished and
                // written into ms; reading earlier would give an incomplete archive.
                using (GZipOutputStream gs = new GZipOutputStream(ms))
                {
                    gs.Write(bytes, 0, bytes.Length);
                }

                return ms.ToArray();
            }
        }

        public static byte[] DecompressToBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            MemoryStream ms = new MemoryStream(bytes);
            MemoryStream resultms = new MemoryStream();

            using (GZipInputStream stream = new GZipInputStream(ms))
            {
                byte[] buffer = new byte[4096];
                int size;
                // Read returns 0 only at the end of the data, so each chunk is appended using the
                // count actually read.
                while ((size = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    resultms.Write(buffer, 0, size);
                }

                return resultms.ToArray();
            }
        }
    }
}
