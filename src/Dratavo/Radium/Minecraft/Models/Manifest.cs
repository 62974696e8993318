/*
 * Models a modpack manifest read from and written to JSON: fields map to lower-camel JSON names,
 * loading goes through ManifestJsonConverter, and saving writes indented JSON.
 * GetManifestTypeFromFile reads only the manifestType token, so the type can be learned without
 * deserializing the full model.
 */
using Dratavo.Common.Base;
using Dratavo.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System;


namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class Manifest : BaseClass
    {
        public const int CurrentModpackManifestFormatVersion = 1; // Increment this when we have new dratavo manifest changes!

        public static string GetManifestTypeFromFile(string path)
        {
            try
            {
                var manifestJson = JObject.Parse(File.ReadAllText(path));
                return manifestJson.SelectToken("manifestType").Value<string>();
            }
            catch (System.Exception e)
            {
                // Any failure, whether an unreadable file, invalid JSON or a missing token, is
                // logged here with its details and replaced by a plain Exception that does not
                // carry the original.
                Logger.Error(e, "[Minecraft] Error reading manifestType from manifest");
                throw new Exception("Error reading manifestType");
            }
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

        /// <summary>
        /// Nullable, so a manifest without a project ID can be represented and, on Save, leaves the
        /// key out.
        /// </summary>
        [JsonProperty(PropertyName = "projectID")]
        public int? ProjectID { get; set; }

        [JsonProperty(PropertyName = "files")]
        public List<ManifestResource> Files { get; set; }

        [JsonProperty(PropertyName = "overrides")]
        public string Overrides { get; set; }

        /// <summary>
        /// Loads a file and deserializes it using the Dratavo Newtonsoft Json converter.
        /// </summary>
        /// <typeparam name="T">Type to deserialize as.</typeparam>
        /// <param name="path">File path.</param>
        /// <returns>Deserialized model.</returns>
        public static T LoadFile<T>(string path)
        {
            // Reads the whole file as text, then deserializes it exactly as LoadJson does.
            var fileContents = System.IO.File.ReadAllText(path);
            return (T)Newtonsoft.Json.JsonConvert.DeserializeObject(fileContents, typeof(T), new ManifestJsonConverter());
        }

        public static T LoadJson<T>(string json)
        {
            // A new converter is made on each call; the cast throws InvalidCastException if the
            // result is not a T.
            return (T)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(T), new ManifestJsonConverter());
        }

        public void Save(string path)
        {
            var settings = new JsonSerializerSettings();
            // Null properties are left out, so a manifest with no ProjectID or Overrides writes no
            // such key rather than null.
            settings.NullValueHandling = NullValueHandling.Ignore;
            // Uses default conversion rather than ManifestJsonConverter; WriteAllText replaces any
            // existing file at path.
            var json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented, settings);
            System.IO.File.WriteAllText(path, json);
        }
    }
}
