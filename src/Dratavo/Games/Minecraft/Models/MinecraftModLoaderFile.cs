/*
 * Pairs a download URL with an install location; with opt-in serialization only these two marked
 * properties reach JSON.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.Models
{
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

        public MinecraftModLoaderFile(Uri uri, string installLocation)
        {
            // Stores the URI as text so that it serializes as a plain string.
            DownloadUrl = uri.ToString();
            InstallLocation = installLocation;
        }
    }
}
