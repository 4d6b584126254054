using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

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

#if NET
        /// <summary>
        /// AES-256-CBC under a key derived from the password (PBKDF2 with SHA-256 and a random
        /// salt); the salt and the IV lead the output. Decrypt with the wrong password throws.
        /// </summary>
        public static byte[] Encrypt(byte[] bytes, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 600000, HashAlgorithmName.SHA256, 32);
                return salt.Concat(aes.IV).Concat(aes.EncryptCbc(bytes, aes.IV)).ToArray();
            }
        }

        public static byte[] Decrypt(byte[] bytes, string password)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, bytes.AsSpan(0, 16), 600000, HashAlgorithmName.SHA256, 32);
                return aes.DecryptCbc(bytes.AsSpan(32), bytes.AsSpan(16, 16));
            }
        }
#endif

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
