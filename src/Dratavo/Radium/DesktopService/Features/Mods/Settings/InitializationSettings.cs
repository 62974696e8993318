/*
 * Top-level settings object with global, addon and Minecraft sections, built from JSON through
 * FromJson. FromJson takes either an already parsed JObject or a JSON string, and reports any
 * failure as one generic exception.
 */
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Global;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;

namespace Dratavo.Radium.DesktopService.Features.Mods.Settings
{
    public class InitializationSettings
    {
        #region Props

        public GlobalSettings Global { get; set; }
        public AddonsSettings Addons { get; set; }
        public MinecraftSettings Minecraft { get; set; }

        #endregion

        public static InitializationSettings FromJson(object json)
        {
            try
            {
                if (json is JObject jsonObject)
                {
                    return jsonObject.ToObject<InitializationSettings>();
                }

                // Any input that is neither a JObject nor a string fails this cast, and the catch
                // below handles it like a parse error.
                return JsonConvert.DeserializeObject<InitializationSettings>((string) json);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, so the real cause is
                // still visible.
                throw new Exception("Unable to parse settings", ex);
            }
        }
    }
}
