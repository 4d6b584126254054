using System.IO;
using System.IO.Compression;

namespace Alrenex.Talvivex.Common.IPC
{
    public class ContentPackager
    {
        /// <summary>
        /// The GZipStream must be disposed before mso.ToArray() so the final compressed block and
        /// the gzip footer are flushed into mso.
        /// </summary>
        public static byte[] Zip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Expects gzip-framed input such as Zip produces; a plain deflate stream or corrupt data
        /// fails inside CopyTo while reading.
        /// </summary>
        public static byte[] Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Copies until Read returns 0, so src must reach an end; neither stream is flushed or
        /// rewound here.
        /// </summary>
        public static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
    }
}
