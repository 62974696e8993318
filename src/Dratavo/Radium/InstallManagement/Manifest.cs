/*
 * Models a modpack manifest that is read from and written to JSON with Newtonsoft.Json, and
 * resolves its overrides folder on disk. GetManifestTypeFromFile peeks at the manifestType value
 * alone, and LoadFile or LoadJson bind a whole document through ManifestJsonConverter.
 * GetOverridesDir validates the raw overrides value, and GetOverridesDirectory builds on that
 * result, keeping it under a root and refusing links along it or inside it.
 */
using Dratavo.Common.IO;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement.JSONConverters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Dratavo.Radium.InstallManagement
{

    [Obfuscation(ApplyToMembers = true)]
    public class Manifest
    {
        // Increment this count if the format of this class EVER changes
        public const int CurrentModpackManifestFormatVersion = 1;

        private const string kInvalidOverridesMessage = "The modpack overrides path must be a relative directory";
        private const string kLinkedOverridesMessage = "The modpack overrides folder must not be or contain a link";
        private static readonly char[] kPathSeparators = new[] { '/', '\\' };
        private static readonly char[] kInvalidOverridesChars = new[] { '<', '>', ':', '"', '|', '?', '*' };
        private static readonly Regex kReservedDeviceName = new Regex("^(con|prn|aux|nul|com[1-9]|lpt[1-9])(\\.|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Parses the file only far enough to read manifestType. Any failure is logged and replaced
        /// by a plain Exception with a fixed message, so callers see neither the original exception
        /// type nor an inner exception.
        /// </summary>
        public static string GetManifestTypeFromFile(string path)
        {
            var manifestType = default(string);
            try
            {
                var json = JObject.Parse(File.ReadAllText(path));
                manifestType = json.SelectToken("manifestType").Value<string>();
            }
            catch (Exception e)
            {
                Logger.Error(e, "[Minecraft] Error reading manifestType from manifest");
                throw new Exception("Error reading manifestType");
            }
            return manifestType;
        }

        [JsonProperty(PropertyName = "manifestType")]
        public string ManifestType { get; set; }

        [JsonProperty(PropertyName = "manifestVersion")]
        public int ManifestVersion { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "author")]
        public string Author { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "projectID")]
        public int? ProjectID { get; set; }

        [JsonProperty(PropertyName = "files")]
        public List<ManifestResource> Files { get; set; }

        [JsonProperty(PropertyName = "overrides")]
        public string Overrides { get; set; }

        /// <summary>
        /// Returns a slash-joined relative path, defaulting to "overrides" when the value is blank.
        /// Empty and "." segments are dropped, so " ./mods//over/ " gives "mods/over". It throws
        /// InvalidDataException for a leading separator, a character from kInvalidOverridesChars or
        /// below space, no segments at all, or a segment that is "..", ends in a dot or space, or
        /// is a reserved device name such as "nul" or "COM1.txt".
        /// </summary>
        public string GetOverridesDir()
        {
            var value = string.IsNullOrWhiteSpace(Overrides) ? "overrides" : Overrides.Trim();
            var rawSegments = value
                .Split(kPathSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Where(segment => segment != ".")
                .ToArray();

            // This is tested on the unsplit value because RemoveEmptyEntries would drop a leading
            // separator and let "/x" pass as "x".
            var hasInvalidRootSeparator = value.IndexOfAny(kPathSeparators) == 0;
            var hasInvalidCharacter = value.IndexOfAny(kInvalidOverridesChars) >= 0;
            var hasControlCharacter = value.Any(character => character < ' ');
            var hasInvalidSegment = rawSegments.Length == 0 || rawSegments.Any(segment =>
                segment == ".." ||
                segment.EndsWith(".", StringComparison.Ordinal) ||
                segment.EndsWith(" ", StringComparison.Ordinal) ||
                kReservedDeviceName.IsMatch(segment));

            if (hasInvalidRootSeparator || hasInvalidCharacter || hasControlCharacter || hasInvalidSegment)
            {
                throw new InvalidDataException(kInvalidOverridesMessage);
            }

            return string.Join("/", rawSegments);
        }

        /// <summary>
        /// Returns the resolved directory whether or not it exists yet, and throws
        /// InvalidDataException if the full path leaves root or any part of it is a link.
        /// </summary>
        public DirectoryInfo GetOverridesDirectory(DirectoryInfo root)
        {
            var rootFullName = Path.GetFullPath(root.FullName).TrimEnd(kPathSeparators);
            // The trailing separator makes the prefix test exact; without it, a root of C:\game
            // would also accept C:\gamedata\x.
            var rootPrefix = rootFullName + Path.DirectorySeparatorChar;
            var relativePath = GetOverridesDir().Replace('/', Path.DirectorySeparatorChar);
            // GetFullPath collapses relative parts, so the ordinal StartsWith compares the
            // resolved location. This is a second guard, because GetOverridesDir already rejects
            // "..".
            var candidate = Path.GetFullPath(Path.Combine(rootPrefix, relativePath));
            if (!candidate.StartsWith(rootPrefix, StringComparison.Ordinal))
            {
                throw new InvalidDataException(kInvalidOverridesMessage);
            }

            // Confirm each component along the path is not a reparse point before touching it from disk.
            var current = rootPrefix;
            foreach (var segment in relativePath.Split(kPathSeparators))
            {
                // For "mods/over" this checks root\mods and then root\mods\over, so a link at any
                // level is caught.
                current = Path.Combine(current, segment);
                if (FileUtility.IsLink(current.CreateDirectoryInfo()))
                {
                    throw new InvalidDataException(kLinkedOverridesMessage);
                }
            }

            // Once the path exists, also confirm no entry deeper inside it is a reparse point.
            var directory = candidate.CreateDirectoryInfo();
            // Only an existing directory is scanned, since a path still to be created has no
            // entries to check.
            if (directory.Exists && HoldsLink(directory))
            {
                throw new InvalidDataException(kLinkedOverridesMessage);
            }
            return directory;
        }

        /// <summary>
        /// Walks the tree depth first and stops at the first link. A link entry returns true before
        /// the nested test runs, so the walk never descends through one.
        /// </summary>
        private static bool HoldsLink(DirectoryInfo directory)
        {
            return directory.EnumerateFileSystemInfos().Any(entry =>
                FileUtility.IsLink(entry) || (entry is DirectoryInfo nested && HoldsLink(nested)));
        }

        [JsonProperty(PropertyName = "image", NullValueHandling = NullValueHandling.Ignore)]
        public string Image { get; set; }

        /// <summary>
        /// Unlike GetManifestTypeFromFile, this lets read and parse exceptions reach the caller.
        /// </summary>
        public static T LoadFile<T>(string path)
        {
            var jsonSerializerSettingsWork = new JsonConverter[] {
                new ManifestJsonConverter()
            };
            return (T)JsonConvert.DeserializeObject(File.ReadAllText(path), typeof(T), jsonSerializerSettingsWork);
        }
        public static T LoadJson<T>(string json)
        {
            var jsonSerializerSettingsWork = new JsonConverter[] {
                new ManifestJsonConverter()
            };
            return (T)JsonConvert.DeserializeObject(json, typeof(T), jsonSerializerSettingsWork);
        }
        /// <summary>
        /// Writes indented JSON and overwrites any existing file. Null properties are left out, so
        /// an unset ProjectID or Overrides is absent from the file rather than written as null.
        /// </summary>
        public void Save(string path)
        {
            var jsonSerializerSettingsWork = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            var json = JsonConvert.SerializeObject(this, Formatting.Indented, jsonSerializerSettingsWork);
            
            File.WriteAllText(path, json);
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class ManifestResource
    {
        /// <summary>
        /// A files entry that omits "required" therefore stays required after deserialization.
        /// </summary>
        public ManifestResource()
        {
            Required = true;
        }

        [JsonProperty(PropertyName = "projectID")]
        public int ProjectID { get; set; }

        [JsonProperty(PropertyName = "fileID")]
        public int FileID { get; set; }

        [JsonProperty(PropertyName = "required")]
        public bool? Required { get; set; }

        [JsonProperty(PropertyName = "isLocked")]
        public bool IsLocked { get; set; }
    }
}
