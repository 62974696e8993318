/*
 * Models a Minecraft version manifest as nested Newtonsoft.Json classes whose JsonProperty names
 * match the manifest keys; the root holds the asset index, launch settings, libraries and
 * arguments. Load reads a file and deserializes it in one step, Save writes the current object
 * indented over the file, and ToJson returns a compact string. Load and Save log failures and
 * rethrow. Each Library nests Natives, Extract, Rules and Downloads, and Downloads holds one
 * artifact plus per-platform classifier artifacts, all sharing the Artifact shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Dratavo.Logging;
using Dratavo.Common;

namespace Dratavo.Games.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class MinecraftVersionJson
    {
        [Obfuscation(ApplyToMembers = true)]
        public class Extract
        {
            /// <summary>
            /// Null when the library has no extract key; an empty JSON array gives an empty list
            /// instead.
            /// </summary>
            [JsonProperty(PropertyName = "exclude")]
            public List<string> Exclude { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Library
        {
            /// <summary>
            /// Holds the library coordinate as one string; nothing in this class splits it into
            /// parts.
            /// </summary>
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            /// <summary>
            /// Kept as a plain string, so a malformed address is not caught when the manifest
            /// loads.
            /// </summary>
            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }

            /// <summary>
            /// The nullable flags keep "absent" apart from false.
            /// </summary>
            [JsonProperty(PropertyName = "serverreq")]
            public bool? ServerReq { get; set; }

            [JsonProperty(PropertyName = "clientreq")]
            public bool? Clientreq { get; set; }

            /// <summary>
            /// Null when the key is absent; each platform string is stored exactly as written, with
            /// no substitution done here.
            /// </summary>
            [JsonProperty(PropertyName = "natives")]
            public Natives Natives { get; set; }

            [JsonProperty(PropertyName = "extract")]
            public Extract Extract { get; set; }

            /// <summary>
            /// Rules keep their manifest order in the list; nothing in this class evaluates them.
            /// </summary>
            [JsonProperty(PropertyName = "rules")]
            public List<Rule> Rules { get; set; }

            /// <summary>
            /// A null Downloads is left out when this object is written.
            /// </summary>
            [JsonProperty(PropertyName = "downloads", NullValueHandling = NullValueHandling.Ignore)]
            public Downloads Downloads { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Natives
        {
            [JsonProperty(PropertyName = "linux")]
            public string Linux { get; set; }

            [JsonProperty(PropertyName = "windows")]
            public string Windows { get; set; }

            [JsonProperty(PropertyName = "osx")]
            public string OSX { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Os
        {
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Rule
        {
            /// <summary>
            /// Action is a raw string, and a rule without an os key leaves Os null.
            /// </summary>
            [JsonProperty(PropertyName = "action")]
            public string Action { get; set; }

            [JsonProperty(PropertyName = "os")]
            public Os Os { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class File
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "sha1")]
            public string Sha1 { get; set; }

            /// <summary>
            /// A size outside the Int32 range makes deserialization throw, so Load fails for the
            /// whole manifest.
            /// </summary>
            [JsonProperty(PropertyName = "size")]
            public int Size { get; set; }

            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Client
        {
            /// <summary>
            /// Argument, File and Type are copied as-is; no substitution happens when they load.
            /// </summary>
            [JsonProperty(PropertyName = "argument")]
            public string Argument { get; set; }

            [JsonProperty(PropertyName = "file")]
            public File File { get; set; }

            [JsonProperty(PropertyName = "type")]
            public string Type { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class VersionLogging
        {
            [JsonProperty(PropertyName = "client")]
            public Client Client { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class MinecraftLauncherArguments
        {
            /// <summary>
            /// Entries are typed as object, so Newtonsoft keeps a plain string entry as a string
            /// and an object entry as a JObject; callers must check each entry's type. The Ignore
            /// setting also keeps a null list out of ToJson output.
            /// </summary>
            [JsonProperty(PropertyName = "game", NullValueHandling = NullValueHandling.Ignore)]
            public List<object> Game { get; set; }

            [JsonProperty(PropertyName = "jvm", NullValueHandling = NullValueHandling.Ignore)]
            public List<object> Jvm { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Artifact
        {
            /// <summary>
            /// The path is stored as relative text; it is not combined with any folder here.
            /// </summary>
            [JsonProperty(PropertyName = "path")]
            public string Path { get; set; }

            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }

            [JsonProperty(PropertyName = "sha1")]
            public string Sha1 { get; set; }

            [JsonProperty(PropertyName = "size")]
            public int Size { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Downloads
        {
            /// <summary>
            /// Artifact and Classifiers bind independently, so either may be null.
            /// </summary>
            [JsonProperty(PropertyName = "artifact")]
            public Artifact Artifact { get; set; }

            [JsonProperty(PropertyName = "classifiers")]
            public Classifiers Classifiers { get; set; }
        }

        /// <summary>
        /// Maps the hyphenated classifier keys; a missing platform leaves its property null.
        /// </summary>
        public class Classifiers
        {
            [JsonProperty(PropertyName = "natives-linux")]
            public Artifact NativesLinux { get; set; }

            [JsonProperty(PropertyName = "natives-windows")]
            public Artifact NativesWindows { get; set; }

            [JsonProperty(PropertyName = "natives-osx")]
            public Artifact NativesOsx { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class AssetIndexObj
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "sha1")]
            public string Sha1 { get; set; }

            [JsonProperty(PropertyName = "size")]
            public int Size { get; set; }

            /// <summary>
            /// TotalSize shares the Int32 limit of the other size fields.
            /// </summary>
            [JsonProperty(PropertyName = "totalSize")]
            public int TotalSize { get; set; }

            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }
        }

        /// <summary>
        /// Null when absent; Id, Sha1 and Url inside are kept as strings with no checking.
        /// </summary>
        [JsonProperty(PropertyName = "assetIndex")]
        public AssetIndexObj AssetIndex { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Both timestamps bind to DateTime, so an unparsable value makes Load throw.
        /// </summary>
        [JsonProperty(PropertyName = "time")]
        public DateTime Time { get; set; }

        /// <summary>
        /// A missing key leaves DateTime.MinValue rather than failing.
        /// </summary>
        [JsonProperty(PropertyName = "releaseTime")]
        public DateTime ReleaseTime { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// MinecraftArguments is one flat string, while Arguments holds separate game and jvm
        /// lists; both bind independently and either may be null.
        /// </summary>
        [JsonProperty(PropertyName = "minecraftArguments")]
        public string MinecraftArguments { get; set; }

        /// <summary>
        /// An absent key leaves 0.
        /// </summary>
        [JsonProperty(PropertyName = "minimumLauncherVersion")]
        public int MinimumLauncherVersion { get; set; }

        [JsonProperty(PropertyName = "assets")]
        public string Assets { get; set; }

        /// <summary>
        /// Names the parent version whose manifest this one builds on; Save omits it when null.
        /// </summary>
        [JsonProperty(PropertyName = "inheritsFrom")]
        public string InheritsFrom { get; set; }

        [JsonProperty(PropertyName = "jar")]
        public string Jar { get; set; }

        [JsonProperty(PropertyName = "logging")]
        public VersionLogging Logging { get; set; }

        /// <summary>
        /// Null, not empty, when the manifest has no libraries key.
        /// </summary>
        [JsonProperty(PropertyName = "libraries")]
        public List<Library> Libraries { get; set; }

        [JsonProperty(PropertyName = "mainClass")]
        public string MainClass { get; set; }

        [JsonProperty(PropertyName = "arguments")]
        public MinecraftLauncherArguments Arguments { get; set; }

        /// <summary>
        /// Logs and rethrows, so callers still see IO and parse failures.
        /// </summary>
        public static MinecraftVersionJson Load(string path)
        {
            try
            {
                Logger.Info($"[Minecraft] loading version.json from {path}");
                // The whole file is read into memory before parsing; a missing file throws
                // FileNotFoundException into the catch below.
                return JsonConvert.DeserializeObject<MinecraftVersionJson>(System.IO.File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Logger.Error(e, "[Minecraft] Could not deserialize Minecraft version.json");
                // The bare throw keeps the original stack trace for callers.
                throw;
            }
        }

        /// <summary>
        /// Like Load, logs and rethrows, so callers still see a failed write.
        /// </summary>
        public void Save(string path)
        {
            try
            {
                Logger.Info($"[Minecraft] Saving version.json to {path}");

                // Ignoring nulls keeps fields that were never set from being written as null.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The global Ignore setting covers every property, not only those marked with
                // their own NullValueHandling, so Save output can drop keys that ToJson keeps.
                var json = JsonConvert.SerializeObject(this, Formatting.Indented, settings);
                // WriteAllText creates the file or replaces any existing content entirely.
                System.IO.File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error serializing Minecraft version.json");
                throw;
            }
        }

        /// <summary>
        /// Unlike Save, this keeps null values and uses no indentation.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
