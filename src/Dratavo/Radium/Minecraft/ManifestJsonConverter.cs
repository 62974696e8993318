/*
 * Reads JSON for any type assignable to Manifest by loading the object, reading its manifestType
 * string and choosing the model from it. Both minecraftModpack and minecraftLegacyFTBModpack
 * become MinecraftModpackManifest, and any other enum value returns the loaded JObject unchanged.
 * Writing is not supported.
 */
using System;
using Dratavo.Radium.Minecraft.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.Minecraft
{
    /// <summary>
    /// Base manifest model parsing factory
    /// </summary>
    public class ManifestJsonConverter : JsonConverter
    {
        #region Inherited

        public override bool CanConvert(Type objectType)
        {
            return typeof(Manifest).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var manifestJson = JObject.Load(reader);
            if (manifestJson == null)
            {
                return null;
            }

            // Enum.Parse is case-sensitive here, so the field must match an enum member name
            // exactly, such as minecraftModpack; an unrecognised name throws.
            var manifestType = (ManifestType)Enum.Parse(typeof(ManifestType), manifestJson["manifestType"].Value<string>());

            serializer.MissingMemberHandling = MissingMemberHandling.Ignore;
            serializer.NullValueHandling = NullValueHandling.Ignore;

            switch (manifestType)
            {
                case ManifestType.minecraftModpack:
                    return manifestJson.ToObject<MinecraftModpackManifest>();

                case ManifestType.minecraftLegacyFTBModpack:
                    return manifestJson.ToObject<MinecraftModpackManifest>();

                default:
                    return manifestJson;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
