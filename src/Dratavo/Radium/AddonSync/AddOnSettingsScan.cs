/*
 * Records one settings file's path relative to a root folder, its content hash and the UTC time it
 * was scanned. The profile reuses the stored hash until the file's times pass that scan time.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Dratavo.Radium.AddonSync
{
    /// <summary>
    /// Represents a file stored inside the game directory which might contain AddOn information.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Obfuscation(Exclude = true)]
    public class AddOnSettingsScan
    {

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("relativePath")]
        public string RelativePath { get; set; }

        [JsonProperty("fingerprint")]
        public long Fingerprint { get; set; }

        public FileInfo GetFullPath(DirectoryInfo rootPath)
        {
            return new FileInfo(Path.Combine(rootPath.FullName, RelativePath));
        }

        public bool IsExpired(DirectoryInfo rootPath)
        {
            var fileInfo = GetFullPath(rootPath);

            // A file created or written after the scan time is stale; equal times count as
            // current.
            if ((fileInfo.CreationTimeUtc > Timestamp) || (fileInfo.LastWriteTimeUtc > Timestamp))
            {
                return true;
            }

            return false;
        }

        public AddOnSettingsScan()
        { }

        public AddOnSettingsScan(string relativePath, long fingerprint)
        {
            RelativePath = relativePath;
            Fingerprint = fingerprint;
            // IsExpired compares the file's UTC times against this value.
            Timestamp = DateTime.UtcNow;
        }
    }
}
