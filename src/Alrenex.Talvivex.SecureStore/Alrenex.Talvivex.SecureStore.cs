/*
 * Keeps strings and byte buffers encrypted with Windows DPAPI at machine scope, so they decrypt on
 * the machine that stored them. Claim decrypts a stored JWT through Data.Retrieve,
 * base64url-decodes its payload and scans the raw JSON text for the custom:perpetual entry. It
 * returns true only when that entry holds the normalised id followed by a positive integer. Any
 * failure in decryption, decoding or parsing yields false.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Numerics;
using System.Diagnostics.Contracts;

namespace Alrenex.Talvivex.SecureStore
{
    public class Claim
    {
        const string CustomPerpetualKey = "custom:perpetual";

        /// <summary>
        /// Parse the licence JWT that was stored as encryption,
        /// this is locked to the device already.
        /// </summary>
        /// <param name="typeId">e.g. 205a94d0-8b28-4984-93c3-25f2858b0cef</param>
        public static bool IsClaimed(byte[] data, string typeId)
        {
            try {
                var claim = Alrenex.Talvivex.SecureStore.Data.Retrieve(data);
                var jwt = claim.Split('.');
                if (jwt.Length != 3) return false;
                String s = jwt[1];
                // Maps base64url characters back to standard base64 and pads with '=' to a
                // multiple of four; a 10-character payload gets two '=', an 8-character one gets
                // none.
                var paddedData = Convert.FromBase64String(s.Replace('_', '/').Replace('-', '+').PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
                var json = Encoding.UTF8.GetString(paddedData);
                var cpId = json.IndexOf(CustomPerpetualKey);
                if (cpId < 0) return false;
                // The entry's text runs from the key to the next comma, or to the next closing
                // brace if no comma follows.
                var stop = json.IndexOf(',', cpId + CustomPerpetualKey.Length);
                if (stop < 0)
                    stop = json.IndexOf('}', cpId + CustomPerpetualKey.Length);
                if (stop < 0) return false;
                String cp = json.Substring(cpId, stop - cpId);
                // Lowercasing and dropping hyphens lets an id such as 205A94D0-8B28-... match the
                // compact form searched in the entry.
                var id = typeId.ToLower().Replace("-", "");
                var pos = cp.IndexOf(id);
                if (pos >= 0) {
                    // Skips the one character after the id, then reads digits; for id:3 this
                    // parses 3 and returns true. With no digits, Int32.Parse throws and the catch
                    // returns false.
                    var idStart = pos + id.Length + 1;
                    var idEnd = idStart;
                    while (idEnd < cp.Length && Char.IsDigit(cp[idEnd])) idEnd++;
                    return Int32.Parse(cp.Substring(idStart, idEnd - idStart)) > 0;
                }
            } catch { }
            return false;
        }
    }
    public class Data
    {
        /// <summary>
        /// Store the plain text in encrypted form. Use Retrieve(...) 
        /// to get it back.
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static byte[] Store(string plainText)
        { 
            return ProtectedData.Protect(
                Encoding.UTF8.GetBytes(plainText), 
                null, 
                DataProtectionScope.LocalMachine);
        }
        /// <summary>
        /// Retrieve the encrypted form back to plain text.
        /// </summary>
        /// <param name="encrytedData"></param>
        /// <returns></returns>
        public static string Retrieve(byte[] encrytedData)
        {
            // An empty string splits into one part, so IsClaimed returns false for null input.
            if (encrytedData == null) return "";

            byte[] data = ProtectedData.Unprotect(
                encrytedData,
                null,
                DataProtectionScope.LocalMachine);

            return Encoding.UTF8.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Buffer encryption.
        /// </summary>
        public static byte[] StoreBytes(byte[] plainBytes, byte[] entropy = null)
        {
            return ProtectedData.Protect(plainBytes, entropy, DataProtectionScope.LocalMachine);
        }
        /// <summary>
        /// Buffer decryption (so retrieval of StoreBytes)
        /// </summary>
        public static byte[] RetrieveBytes(byte[] encrytedData, byte[] entropy = null)
        {
            if (encrytedData == null) return null;
            // The entropy must equal the value given to StoreBytes, or Unprotect fails.
            return ProtectedData.Unprotect(encrytedData, entropy, DataProtectionScope.LocalMachine);
        }
    }
}
