/*
 * Round-trips objects through JSON, UTF-8 bytes, Windows DPAPI and Base64, with the protection
 * tied to the current Windows user. In both directions a failure is logged and null is returned
 * instead of an exception.
 */
using System;
using System.Security.Cryptography;
using Dratavo.Logging;
using Newtonsoft.Json;

namespace Dratavo.Radium.Security
{
    public class ProtectedDataHelper
    {
        /// <summary>
        /// This encoding is shared and mutable and is used in both directions, so changing it
        /// between an encrypt and a decrypt would garble the JSON.
        /// </summary>
        public static System.Text.Encoding Encoder = System.Text.Encoding.UTF8;

        public static T Decrypt<T>(string data) where T : class
        {
            try
            {
                var bytes = ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser);
                return JsonConvert.DeserializeObject<T>(Encoder.GetString(bytes));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to decrypt data", e);
                return default(T);
            }
        }

        public static string Encrypt<T>(T obj)
        {
            try
            {
                var bytes = Encoder.GetBytes(JsonConvert.SerializeObject(obj));
                return Convert.ToBase64String(ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to encrypt data", e);
                return null;
            }
        }
    }
}
