// Stand-in for LIonic.Zlib (a DotNetZip-style zlib library): not available here, so the game's scripts run on this plain version.
// Whole buffers are compressed and uncompressed in the zlib format (RFC 1950) by .NET's own ZLibStream.
using System.IO;
using System.IO.Compression;

namespace LIonic.Zlib
{
    public static class ZlibStream
    {
        public static byte[] CompressBuffer(byte[] b)
        {
            using (var output = new MemoryStream())
            {
                using (var z = new System.IO.Compression.ZLibStream(output, CompressionLevel.Optimal, true))
                {
                    z.Write(b, 0, b.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] UncompressBuffer(byte[] compressed)
        {
            using (var input = new MemoryStream(compressed))
            using (var z = new System.IO.Compression.ZLibStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                z.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
