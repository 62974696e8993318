using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Request to create minecraft instance
    /// </summary>
    public class CreateMcInstanceArgs
    {
        /// <summary>
        /// The name of the modpack for the instance
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Override the default install path
        /// </summary>
        public string InstallPath { get; set; }

        /// <summary>
        /// Minecraft version string : 1.14.3
        /// </summary>
        public string McVersion { get; set; }

        /// <summary>
        /// Core project id
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Path to profile image
        /// </summary>
        public string ProfileImagePath { get; set; }

        /// <summary>
        /// Pack manifest
        /// </summary>
        public JObject Manifest { get; set; }

        /// <summary>
        /// Accepts either a JObject or a JSON string. Any other type fails the string cast, and
        /// that error, like a parse error, is wrapped with the inner exception kept. A null json
        /// gives null from DeserializeObject instead of throwing.
        /// </summary>
        public static CreateMcInstanceArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<CreateMcInstanceArgs>();
                } else {
                    return JsonConvert.DeserializeObject<CreateMcInstanceArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse CreateMcInstanceArgs", e);
            }
        }
    }
}
