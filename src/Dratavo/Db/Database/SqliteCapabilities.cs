using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dratavo.Db.Database
{
    /// <summary>
    /// Describes what the underlying SQLite build/version supports.
    /// </summary>
    public class SqliteCapabilities
    {
        /// <summary>
        /// Version string reported by the SQLite connection (e.g. "3.42.0").
        /// "unknown" when the version could not be determined (pre-initialize).
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Whether the SQLite version supports standard <c>INSERT ... ON CONFLICT</c> upsert grammar (3.24.0+).
        /// </summary>
        public bool SupportsUpsert { get; }

        /// <summary>
        /// Whether the database file reports WAL (Write-Ahead Logging) as its journal mode.
        /// </summary>
        public bool IsWalEnabled { get; }

        /// <summary>
        /// Constructs a capabilities record.
        /// </summary>
        public SqliteCapabilities(string version, bool supportsUpsert, bool isWalEnabled = false)
        {
            Version = version ?? string.Empty;
            SupportsUpsert = supportsUpsert;
            IsWalEnabled = isWalEnabled;
        }

        /// <summary>
        /// Builds a capabilities record from the reported SQLite version string.
        /// Passing an empty/unknown version yields the conservative set (no upsert).
        /// </summary>
        public static SqliteCapabilities FromVersion(string version, string journalMode = null)
        {
            // Only the stored label falls back to "unknown". The upsert check still receives the
            // original value, so a null or empty version yields false.
            var versionLabel = string.IsNullOrEmpty(version) ? "unknown" : version;
            return new SqliteCapabilities(
                version: versionLabel,
                supportsUpsert: IsVersionAtLeast(version, 3, 24),
                isWalEnabled: string.Equals(journalMode, "wal", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Stable key/value pairs used by the logger when emitting a capabilities line.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> EnumerateFlags()
        {
            // Boolean.ToString gives "True" or "False", and lowercasing produces stable
            // "true"/"false" keys for the log line.
            yield return new KeyValuePair<string, string>(
                "supports_upsert",
                SupportsUpsert.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());
            yield return new KeyValuePair<string, string>(
                "wal_enabled",
                IsWalEnabled.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());
        }

        public override string ToString()
        {
            var flags = string.Join(
                ", ",
                EnumerateFlags().Select(f => $"{f.Key}={f.Value}"));
            // EnumerateFlags always yields two pairs, so with the current flags the first branch
            // is not reached. An example result is "version=3.42.0, supports_upsert=true,
            // wal_enabled=false".
            return string.IsNullOrEmpty(flags) ? $"version={Version}" : $"version={Version}, {flags}";
        }

        internal static bool IsVersionAtLeast(string version, int major, int minor)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }

            // Only the first two dot-separated parts are compared, and any patch part is ignored.
            // For example, "3.45.1" parses as major 3 and minor 45.
            var parts = version.Split('.');
            if (parts.Length < 2)
            {
                return false;
            }

            if (!int.TryParse(parts[0], out var parsedMajor))
            {
                return false;
            }

            if (!int.TryParse(parts[1], out var parsedMinor))
            {
                return false;
            }

            // With a 3.24 threshold, "3.24.0" and "4.0" pass, while "3.9.2" fails because 9 < 24.
            // A non-numeric part such as "x.1" also fails.
            return parsedMajor > major || (parsedMajor == major && parsedMinor >= minor);
        }

        /// <summary>
        /// Returns the empty/unknown capabilities baseline used before the service initializes.
        /// </summary>
        public static SqliteCapabilities Unknown { get; } = new SqliteCapabilities("unknown", supportsUpsert: false, isWalEnabled: false);
    }
}
