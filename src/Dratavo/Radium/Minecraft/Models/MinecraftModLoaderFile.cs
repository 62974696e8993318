/*
 * Records where a mod loader file is downloaded from and where it is installed; opt-in
 * serialization writes only these two keys.
 */
namespace Dratavo.Radium.Minecraft.Models
{
    using Newtonsoft.Json;
    using System;

    [JsonObject(MemberSerialization.OptIn)]
    public class MinecraftModLoaderFile
    {
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        [JsonProperty("installLocation")]
        public string InstallLocation { get; set; }

        public MinecraftModLoaderFile()
        {
        }

        /// <summary>
        /// uri must not be null; it is kept as its ToString text.
        /// </summary>
        public MinecraftModLoaderFile(Uri uri, string installLocation)
        {
            DownloadUrl = uri.ToString();
            InstallLocation = installLocation;
        }
    }
}
