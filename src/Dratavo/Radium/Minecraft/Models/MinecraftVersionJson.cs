/*
 * Models a Minecraft version JSON document and moves it between disk and objects with Json.NET.
 * Load reads the whole file and deserializes it into the nested types: libraries with natives,
 * rules and download artifacts, logging client settings, and game and JVM argument lists. Save
 * writes an instance back indented with null properties left out, while ToJson returns compact
 * text with nulls kept. Load and Save catch and log every exception, so Load signals failure only
 * by returning null and Save not at all.
 */
using Dratavo.Logging;
using Dratavo.Radium.Minecraft.Launcher.Profiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    class MinecraftVersionJson
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Non-nullable dates and numbers take default values when their keys are missing, for
        /// example DateTime.MinValue here, and Save writes those defaults back because ignoring
        /// nulls does not drop value types.
        /// </summary>
        [JsonProperty(PropertyName = "time")]
        public DateTime Time { get; set; }

        [JsonProperty(PropertyName = "releaseTime")]
        public DateTime ReleaseTime { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The flat argument string and the structured Arguments object are both mapped; whichever
        /// the file lacks stays null and Save leaves it out.
        /// </summary>
        [JsonProperty(PropertyName = "minecraftArguments")]
        public string MinecraftArguments { get; set; }

        [JsonProperty(PropertyName = "minimumLauncherVersion")]
        public int MinimumLauncherVersion { get; set; }

        [JsonProperty(PropertyName = "assets")]
        public string Assets { get; set; }

        [JsonProperty(PropertyName = "inheritsFrom")]
        public string InheritsFrom { get; set; }

        [JsonProperty(PropertyName = "jar")]
        public string Jar { get; set; }

        [JsonProperty(PropertyName = "logging")]
        public VersionLogging Logging { get; set; }

        [JsonProperty(PropertyName = "libraries")]
        public List<Library> Libraries { get; set; }

        [JsonProperty(PropertyName = "mainClass")]
        public string MainClass { get; set; }

        [JsonProperty(PropertyName = "arguments")]
        public MinecraftLauncherArguments Arguments { get; set; }

        [Obfuscation(ApplyToMembers = true)]
        public class Extract
        {
            [JsonProperty(PropertyName = "exclude")]
            public List<string> Exclude { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Library
        {
            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }

            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }

            /// <summary>
            /// Nullable flags keep a missing key distinct from false.
            /// </summary>
            [JsonProperty(PropertyName = "serverreq")]
            public bool? ServerReq { get; set; }

            [JsonProperty(PropertyName = "clientreq")]
            public bool? Clientreq { get; set; }

            [JsonProperty(PropertyName = "natives")]
            public Natives Natives { get; set; }

            [JsonProperty(PropertyName = "extract")]
            public Extract Extract { get; set; }

            /// <summary>
            /// Rules are stored as read; nothing in this class evaluates them.
            /// </summary>
            [JsonProperty(PropertyName = "rules")]
            public List<Rule> Rules { get; set; }

            /// <summary>
            /// This property-level setting omits a null Downloads even under ToJson's default
            /// settings, unlike most other properties.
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
            [JsonProperty(PropertyName = "action")]
            public string Action { get; set; }

            [JsonProperty(PropertyName = "os")]
            public Os Os { get; set; }
        }

        /// <summary>
        /// This nested File hides System.IO.File inside the class, which is why Load and Save name
        /// System.IO.File in full.
        /// </summary>
        [Obfuscation(ApplyToMembers = true)]
        public class File
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "sha1")]
            public string Sha1 { get; set; }

            /// <summary>
            /// Sizes are int, so a size above 2147483647 in the file makes deserialization throw
            /// and Load return null.
            /// </summary>
            [JsonProperty(PropertyName = "size")]
            public int Size { get; set; }

            [JsonProperty(PropertyName = "url")]
            public string Url { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Client
        {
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
            /// Entries are object because they can be plain strings or nested JSON objects; the
            /// latter come back as Json.NET token objects, not typed classes.
            /// </summary>
            [JsonProperty(PropertyName = "game", NullValueHandling = NullValueHandling.Ignore)]
            public List<object> Game { get; set; }

            [JsonProperty(PropertyName = "jvm", NullValueHandling = NullValueHandling.Ignore)]
            public List<object> Jvm { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        public class Artifact
        {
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
            [JsonProperty(PropertyName = "artifact")]
            public Artifact Artifact { get; set; }
        }

        /// <summary>
        /// Loads a Minecraft version .json file from the specified <paramref name="path"/>.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>
        /// a <see cref="MinecraftVersionJson"/> or null.
        /// </returns>
        public static MinecraftVersionJson Load(string path)
        {
            try
            {
                Logger.Info($"[Minecraft] loading version.json from {path}");
                // A missing or unreadable file throws here, and Load returns null after logging.
                var jsonString = System.IO.File.ReadAllText(path);

                // Text that is the JSON literal null deserializes to null and is returned as is.
                var json = JsonConvert.DeserializeObject<MinecraftVersionJson>(jsonString);

                return json;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[Minecraft] Could not deserialize Minecraft version.json");
                return null;
            }

        }

        /// <summary>
        /// Serializes this instances and save it to the specified <paramref name="path"/>.
        /// </summary>
        public void Save(string path)
        {
            try
            {
                Logger.Info($"[Minecraft] Saving version.json to {path}");
                // Ignoring nulls keeps optional keys such as inheritsFrom absent from the file
                // instead of written as null.
                var serializerSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
                var json = JsonConvert.SerializeObject(this, Formatting.Indented, serializerSettings);
                // Overwrites any existing file; failures are only logged, so callers cannot tell
                // the save failed.
                System.IO.File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error serializing Minecraft version.json");
            }
        }

        public string ToJson()
        {
            // Uses default settings: compact text with null properties written out, except those
            // whose attributes say to ignore nulls.
            return JsonConvert.SerializeObject(this);
        }
    }
}
