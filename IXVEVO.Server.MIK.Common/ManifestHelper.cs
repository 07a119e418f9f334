using System.IO;
using System.IO.Compression;

namespace IXVEVO.Server.MIK.Common
{
    public static class ManifestHelper
    {
        /// <summary>
        /// The manifest's bytes compressed with deflate; with gzipFormat the deflate data is
        /// wrapped in the gzip format (header and checksum), otherwise it is the raw deflate
        /// stream.
        /// </summary>
        public static byte[] CompressManifest(byte[] manifest, bool gzipFormat)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (Stream compressor = gzipFormat
                    ? (Stream)new GZipStream(output, CompressionLevel.Optimal, true)
                    : new DeflateStream(output, CompressionLevel.Optimal, true))
                {
                    compressor.Write(manifest, 0, manifest.Length);
                }
                return output.ToArray();
            }
        }
    }
}
