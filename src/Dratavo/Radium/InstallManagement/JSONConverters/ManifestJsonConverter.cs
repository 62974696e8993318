/*
 * Reads manifest JSON into a concrete manifest class chosen by its "manifestType" field; writing
 * is not supported.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Dratavo.Radium.Modpacks.Models;
using Dratavo.Radium.Minecraft;

namespace Dratavo.Radium.InstallManagement.JSONConverters
{
    public class ManifestJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Manifest).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            if (jsonObject == null) return null;

            // Enum.Parse is case-sensitive here and throws if the field's text is not a
            // ManifestType name.
            ManifestType manifestType = (ManifestType)Enum.Parse(typeof(ManifestType), jsonObject["manifestType"].Value<string>());

            serializer.MissingMemberHandling = MissingMemberHandling.Ignore;
            serializer.NullValueHandling = NullValueHandling.Ignore;

            switch (manifestType)
            {
                // Both Minecraft manifest types map to MinecraftModpackManifest; any other defined
                // type reaches the default branch, which returns the raw JObject rather than a
                // Manifest.
                case ManifestType.modpack:
                    return jsonObject.ToObject<ModpackInstanceManifestModel>();
                case ManifestType.minecraftModpack:
                    return jsonObject.ToObject<MinecraftModpackManifest>();
                case ManifestType.minecraftLegacyFTBModpack:
                    return jsonObject.ToObject<MinecraftModpackManifest>();
                default:
                    return jsonObject;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only reading is implemented; serializing a Manifest with this converter throws.
            throw new NotSupportedException();
        }
    }
}
