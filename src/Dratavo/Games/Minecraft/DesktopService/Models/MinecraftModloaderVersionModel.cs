/*
 * Gives a JSON view of one mod-loader version: its name, whether it is the latest or recommended
 * build, the Minecraft version it targets, and its loader type.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Newtonsoft.Json;

namespace Dratavo.Games.Minecraft.DesktopService.Models
{
    public class MinecraftModloaderVersionModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; private set; }

        /// <summary>
        /// Ignore has no effect on bool and int, so IsLatest, IsRecommended and Type are always
        /// written. Only a null Name or MinecraftVersion is omitted.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsLatest { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsRecommended { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MinecraftVersion { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Type { get; private set; }

        public MinecraftModloaderVersionModel(string name, bool isLatest, bool isRecommended, string minecraftVersion, ModLoaderType modloaderType)
        {
            Name = name;
            IsLatest = isLatest;
            IsRecommended = isRecommended;
            MinecraftVersion = minecraftVersion;
            // The enum is stored as its underlying int, so the JSON always holds a number,
            // whatever enum converter is configured.
            Type = (int)modloaderType;
        }
    }
}
