/*
 * Stores a 64-bit hash as text in a .dratavo-hash file inside a folder and reads it back. Write
 * does nothing when the folder is missing. Every method logs exceptions rather than throwing them.
 */
using System;
using System.Globalization;
using System.IO;
using Dratavo.Logging;

namespace Dratavo.Radium.Fingerprinting
{
    public class FingerprintOverride
    {
        public const string FingerprintOverrideFile = ".dratavo-hash";

        public static void Write(long hash, string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return;
                }

                // Written with the invariant culture, so the digits carry no locale-specific
                // formatting when read back.
                string hashString = hash.ToString(CultureInfo.InvariantCulture);
                File.WriteAllText(Path.Combine(path, FingerprintOverrideFile), hashString + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error writing fingerprint override file");
            }
        }

        public static bool Exists(string path)
        {
            try
            {
                return File.Exists(Path.Combine(path, FingerprintOverrideFile));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        public static long Read(string path)
        {
            long ret = 0L;
            try
            {
                if (!Exists(path))
                {
                    return ret;
                }

                string filteredHash = File.ReadAllText(Path.Combine(path, FingerprintOverrideFile));
                // If the parse fails, ret is left at 0, and the newline Write adds is tolerated as
                // trailing white space. A missing, unreadable or malformed file therefore reads
                // the same as a stored hash of 0.
                long.TryParse(filteredHash, out ret);
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return ret;
            }
        }
    }
}
