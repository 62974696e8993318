/*
 * Turns local strings into ciphertext and back with one shared StringCipher. It also derives a
 * per-user key by hashing the salt, a fixed constant and the ServiceProxy user ID.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Networking
{
    public static class EncryptionHelper
    {
        private static readonly string m_Salt = "EncryptionHelper-Release";
        private static readonly string m_InsecurePassword = "EncryptionHelper-Release-Password";
        private static readonly StringCipher m_StringCipher = new StringCipher(m_InsecurePassword);

        public static string EncryptLocalString(string value)
        {
            return m_StringCipher.Encrypt(value);
        }

        public static string DecryptLocalString(string value)
        {
            var result = value;

            // If decryption throws for any reason, the input is returned unchanged. So a value
            // that was never encrypted passes through as is.
            try
            {
                result = m_StringCipher.Decrypt(value);
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the key the server expects from this client, derived from the current user's id.
        /// </summary>
        /// <returns></returns>
        public static string GetLandezoKey()
        {
            var userId = ServiceProxy.Instance.UserID;

            // The bytes are ASCII, so any non-ASCII character in the user ID becomes '?' before
            // hashing.
            var key = Encoding.ASCII.GetBytes(m_Salt + "SERVER_KEY_SECRET_PLACEHOLDER" + userId);

            var sha = new SHA1Managed();

            // SHA-1 gives 20 bytes, so the result is always 40 lowercase hex characters.
            var hashBytes = sha.ComputeHash(key);

            return hashBytes.ToHexString().ToLowerInvariant();
        }
    }
}
