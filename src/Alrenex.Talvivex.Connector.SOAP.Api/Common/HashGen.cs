/*
 * Produces salted SHA-256 hashes as lowercase hex text: CreateHash draws a fresh 16-byte random
 * salt from GetSalt, hashes salt plus text with GetHash, and returns the salt followed by the
 * digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Alrenex.Talvivex.Connector.SOAP.Api.Common
{
    public class HashGen
    {
        public static string GetSalt()
        {
            var arr = new byte[16];

            using (var rnd = RandomNumberGenerator.Create())
            {
                rnd.GetBytes(arr);

                return BitConverter.ToString(arr).Replace("-", "").ToLower();
            }
        }

        private static string GetHash(string text)
        {
            using (var algorithm = SHA256.Create())
            {
                var bytes = algorithm.ComputeHash(Encoding.UTF8.GetBytes(text));

                return BitConverter.ToString(bytes).Replace("-", "").ToLower();
            }
        }

        public static string CreateHash(string text)
        {
            var salt = GetSalt();
            // The result is 32 hex characters of salt then 64 of digest, 96 in all, so the salt is
            // the first 32 characters.
            return salt + GetHash(salt + text);
        }
    }
}
