/*
 * Exposes two entry points that forward a settings object to AddonSettingsAPI or
 * MinecraftSettingsAPI and then report success through an optional callback.
 */
using Dratavo.Plugin.Models;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Games;
using Dratavo.Radium.Minecraft;
using Dratavo.Radium.Minecraft.Launcher;

namespace Dratavo.Plugin
{
    public class SettingsAPI : PartBaseAPI
    {
        public SettingsAPI(API api) : base(api) {}

        /// <summary>
        /// Unlike AddonSyncAPI's methods, this runs on the caller's thread with no initialization
        /// check. A null settings object also counts as success, and an exception from Update skips
        /// the callback.
        /// </summary>
        public void UpdateAddonsSettings(AddonsSettings settings, Callback callback = null)
        {
            if (settings == null)
            {
                callback?.Invoke(new CallbackResult(true));
                return;
            }

            AddonSettingsAPI.Update(settings);
            callback?.Invoke(new CallbackResult(true));
        }

        public void UpdateMinecraftSettings(MinecraftSettings settings, Callback callback = null)
        {
            if (settings == null)
            {
                callback?.Invoke(new CallbackResult(true));
                return;
            }

            MinecraftSettingsAPI.Update(settings);
            callback?.Invoke(new CallbackResult(true));
        }
    }
}
