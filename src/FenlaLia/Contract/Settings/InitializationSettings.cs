/*
 * Bundles global, addon, Minecraft and per-game settings into one object parsed from a JObject or
 * a JSON string. Nested groups absent from the JSON stay null, because no merge like
 * MinecraftSettings.Assign happens here.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Settings.Addons;
using FenlaLia.Contract.Settings.Global;
using FenlaLia.Contract.Settings.Minecraft;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.Settings
{
    public class InitializationSettings
    {
        public GlobalSettings Global { get; set; }
        public AddonsSettings Addons { get; set; }
        public MinecraftSettings Minecraft { get; set; }
        public IEnumerable<GameSettings> Games { get; set; }
        public static InitializationSettings FromJson(object json)
        {
            try
            {
                if (json is Newtonsoft.Json.Linq.JObject jsonObject)
                {
                    return jsonObject.ToObject<InitializationSettings>();
                }
                else
                {
                    return JsonConvert.DeserializeObject<InitializationSettings>((string)json);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast of a non-string input, is rethrown with a
                // fixed message and the original error as the inner exception.
                throw new Exception("Unable to parse settings", ex);
            }
        }
    }
}
