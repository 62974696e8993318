using System;
using System.Globalization;
using System.IO;

using Dratavo.Logging;

namespace Dratavo.Radium.Mods.Fingerprinting
{
    /// <summary>
    /// Reads and writes a marker file holding an invariant-culture number that replaces a folder's
    /// computed fingerprint.
    /// </summary>
    public class FingerprintOverride
    {
        /// <summary>
        /// File that, if present, contains a number that overrides calculated fingerprint
        /// </summary>
        public const string FingerprintOverrideFile = ".dratavo-hash";

        /// <summary>
        /// Overwrites a file that overrides calculated hash (meaning file not present is invalid, and mismatched fingerprint with file preset is expected)
        /// </summary>
        public static void Write(long hash, string path)
        {
            try
            {
                // Nothing is written into a folder that does not exist; all errors are logged and
                // swallowed.
                if (!Directory.Exists(path))
                {
                    return;
                }

                string hashString = hash.ToString(CultureInfo.InvariantCulture);
                File.WriteAllText(Path.Combine(path, FingerprintOverrideFile), hashString + Environment.NewLine);
            }
            catch(Exception exc)
            {
                Logger.Error(exc, "Error writing fingerprint override file");
            }
        }

        /// <summary>
        /// Returns if the path has an override file present
        /// </summary>
        public static bool Exists(string path)
        {
            try
            {
                return File.Exists(Path.Combine(path, FingerprintOverrideFile));
            }
            catch(Exception exc)
            {
                Logger.Error(exc);
                return false;
            }
        }

        /// <summary>
        /// Reads the file that contains hash override from a path
        /// </summary>
        public static long Read(string path)
        {
            // Zero is returned when the file is missing, unreadable or not a valid long, so zero
            // also means no override.
            long hash = 0;

            try
            {
                if (!Exists(path))
                {
                    return hash;
                }

                long.TryParse(File.ReadAllText(Path.Combine(path, FingerprintOverrideFile)), out hash);
                return hash;
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                return hash;
            }
        }
    }
}
