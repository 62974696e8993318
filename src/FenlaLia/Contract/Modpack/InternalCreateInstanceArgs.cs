using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Request to create minecraft instance
    /// </summary>
    public class InternalCreateInstanceArgs
    {
        /// <summary>
        /// The name of the modpack for the instance
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Id of the game the modpack is for
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Core project id
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Core project file id
        /// </summary>
        public int FileId { get; set; }

        /// <summary>
        /// Minecraft version string : 1.14.3
        /// </summary>
        public string GameVersion { get; set; }

        /// <summary>
        /// Game version type id
        /// </summary>
        public int? GameVersionTypeId { get; set; }

        /// <summary>
        /// Author name
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Profile image name from manifest
        /// </summary>
        public string ManifestImage { get; set; }

        /// <summary>
        /// Temp folder path to stage modpack creation
        /// </summary>
        public string TempFolderPath { get; set; }

        /// <summary>
        /// Takes a JObject or a JSON string, and wraps any failure with the inner exception kept.
        /// GameVersionTypeId stays null when missing, unlike the int ids, which fall back to 0.
        /// </summary>
        public static InternalCreateInstanceArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<InternalCreateInstanceArgs>();
                } else {
                    return JsonConvert.DeserializeObject<InternalCreateInstanceArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse InternalCreateInstanceArgs", e);
            }
        }
    }
}
