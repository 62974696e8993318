/*
 * Copies Minecraft launcher settings into the shared
 * ElectronSettingsManager.Instance.Settings.MinecraftSettings object. Update returns at once when
 * no settings are loaded, then calls one helper per field. Each helper treats null as "leave
 * unchanged", so a caller can send only the fields it wants to alter. The helpers reread the
 * singleton rather than receiving it, and none of them repeats the null check on Settings.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Launcher;
using Dratavo.Logging;

namespace Dratavo.Plugin
{
    /// <summary>
    /// Handles updating minecraft settings
    /// </summary>
    internal class MinecraftSettingsAPI
    {
        public static void Update(MinecraftSettings settings)
        {
            var instance = ElectronSettingsManager.Instance;
            // This single check guards every helper below, because they dereference Settings
            // without testing it; calling a helper with no settings loaded would throw a
            // NullReferenceException.
            if (instance.Settings == null)
            {
                return;
            }

            // Fields are applied independently in this fixed order, so one absent field does not
            // stop the rest.
            UpdateRoot(settings.MinecraftRoot);
            UpdatePreferredReleaseOption(settings.PreferredRelease);
            UpdateUseDesktopResolution(settings.UseDesktopResolution);
            UpdateResolutionWidth(settings.ResolutionWidth);
            UpdateResolutionHeight(settings.ResolutionHeight);
            UpdateLauncherVisibility(settings.LauncherVisibility);
            UpdateJavaExecutable(settings.JavaExecutable);
            UpdateMaxMemAllocation(settings.MaxMemoryAllocation);
            UpdateAdditionalJavaArgs(settings.AdditionalJavaArguments);
            UpdateProfileBackups(settings.ProfileBackups);
            UpdateOverrideLauncher(settings.LauncherOverride);
        }

        static void UpdateRoot(string root)
        {
            // Only null is skipped, so an empty string still replaces the stored root, which is
            // also handed to SetMinecraftRootInRegistryForSupportTools.
            if (root == null) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.MinecraftRoot = root;
            SetMinecraftRootInRegistryForSupportTools(root);
        }

        static void UpdatePreferredReleaseOption(MinecraftPreferredReleaseOption? setting)
        {
            if (!setting.HasValue) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.PreferredRelease = setting;
        }

        static void UpdateUseDesktopResolution(bool? setting)
        {
            if (!setting.HasValue) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.UseDesktopResolution = setting;
        }

        static void UpdateResolutionWidth(int? setting)
        {
            if (!setting.HasValue) return;
            // Width and height are stored separately with no range check, so a request that
            // carries only one of them leaves the other as it was.
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.ResolutionWidth = setting;
        }

        static void UpdateResolutionHeight(int? setting)
        {
            if (!setting.HasValue) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.ResolutionHeight = setting;
        }

        static void UpdateLauncherVisibility(MinecraftLauncherVisibilityOption? setting)
        {
            if (!setting.HasValue) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.LauncherVisibility = setting;
        }

        static void UpdateJavaExecutable(string setting)
        {
            // As with the root and the Java arguments, only null is skipped; any other string,
            // including an empty one, is stored as given.
            if (setting == null) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.JavaExecutable = setting;
        }

        static void UpdateMaxMemAllocation(int? setting)
        {
            // The value is stored as sent, with no lower or upper bound applied here.
            if (!setting.HasValue) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.MaxMemoryAllocation = setting;
        }

        static void UpdateAdditionalJavaArgs(string setting)
        {
            if (setting == null) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.AdditionalJavaArguments = setting;
        }

        static void UpdateProfileBackups(int? setting)
        {
            if (!setting.HasValue) return;
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.ProfileBackups = setting;
        }

        static void UpdateOverrideLauncher(MinecraftLauncherOverride setting)
        {
            // A null override keeps the existing one; a non-null override is logged with its Url
            // and Size before it replaces the stored object.
            if (setting == null) return;
            Logger.Info($"UpdateOverrideLauncher {setting.Url}, {setting.Size}");
            ElectronSettingsManager.Instance.Settings.MinecraftSettings.LauncherOverride = setting;
        }

        static void SetMinecraftRootInRegistryForSupportTools(string root)
        {
        }
    }
}
