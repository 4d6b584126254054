/*
 * Produces salted SHA-256 hex strings. A random 16-byte salt becomes 32 lowercase hex characters
 * and is put in front of the hash of salt plus text. The result is 96 characters long, and its
 * first 32 are the salt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Alrenex.Talvivex.Connector.CSV.Api.Common
{
    public class HashGen
    {
        public static string GetSalt()
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
                return BitConverter.ToString(bytes).Replace("-", "").ToLower();
            }
        }

        private static string GetHash(string text)
        {
            using (var sha256 = SHA256.Create())
                return BitConverter.ToString(
                           sha256.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
        }

        public static string CreateHash(string text)
        {
            var salt = GetSalt();
            // The salt is hashed ahead of the text and stays readable at the front, so hashing the
            // same text twice gives different results.
            return salt + GetHash(salt + text);
        }
    }
}
