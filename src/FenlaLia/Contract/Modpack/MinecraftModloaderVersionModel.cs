/*
 * Immutable description of one modloader version: its name, latest and recommended flags, target
 * Minecraft version and loader type, all set once through the constructor.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Modpack
{
    public class MinecraftModloaderVersionModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsLatest { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsRecommended { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MinecraftVersion { get; private set; }

        /// <summary>
        /// The bool and int properties are always written when serialized, because value types are
        /// never null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Type { get; private set; }

        /// <summary>
        /// The modloaderType argument is stored under the property name Type.
        /// </summary>
        public MinecraftModloaderVersionModel(string name, bool isLatest, bool isRecommended, string minecraftVersion, int modloaderType) {
            Name = name;
            IsLatest = isLatest;
            IsRecommended = isRecommended;
            MinecraftVersion = minecraftVersion;
            Type = modloaderType;
        }
    }
}
