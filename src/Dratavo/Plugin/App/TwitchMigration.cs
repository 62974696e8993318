/*
 * Copies the game-instance files from a Twitch data folder under the user's Library/Application
 * Support into this app's GameInstances folder, and builds Minecraft settings from JSON files kept
 * in that same Twitch folder. Migrate refuses to run over a non-empty destination unless told to
 * override, and then copies each top-level file, overwriting any existing copy.
 * GetMinecraftSettings reads the default and user settings files and lays the user values over the
 * defaults. If the resulting Minecraft and install roots are not both existing folders, it derives
 * MinecraftRoot from the instance list in MinecraftGameInstance.json.
 */
using System;
using System.IO;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dratavo.Plugin.App
{
    sealed class TwitchMigration : ITwitchMigration
    {
        private const string kTwitchUnInstallLocationKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{DEE70742-F4E9-44CA-B2B9-EE95DCF37295}";
        private const string kInstallLocationKey = "InstallLocation";

        private const string kMinecraftDefaultSettings = "Minecraft.settings";
        private const string kMinecraftUserSettings = "MinecraftSettings.json";

        private const string kMinecraftGameInstance = "MinecraftGameInstance.json";

        /// <summary>
        /// Both interface members forward to the static methods, so callers through
        /// ITwitchMigration and static callers run the same code.
        /// </summary>
        void ITwitchMigration.Migrate(bool overrideExisting) => Migrate(overrideExisting);

        MinecraftSettings ITwitchMigration.GetMinecraftSettings() => GetMinecraftSettings();

        /// <summary>
        /// A destination that exists but holds no files counts as not migrated, so the copy runs
        /// without overrideExisting. Only files directly in the source folder are copied;
        /// subfolders are not.
        /// </summary>
        public static void Migrate(bool overrideExisting = false)
        {
            Logger.Info($"start migration '{overrideExisting}'");
            string destFolder = Path.Combine(RadiumApp.DataPath, "GameInstances");
            if (Directory.Exists(destFolder) && Directory.GetFiles(destFolder).Any() && !overrideExisting)
            {
                throw new Exception("Already migrated");
            }
            // The destination is created before the source is checked, so a missing Twitch folder
            // still leaves an empty GameInstances folder behind.
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            // GetTwitchInstanceFolder throws if the Twitch GameInstances folder does not exist,
            // which ends the migration at this point.
            foreach (string file in Directory.GetFiles(GetTwitchInstanceFolder()))
            {
                try
                {
                    File.Copy(file, Path.Combine(destFolder, new FileInfo(file).Name), true); 
                }
                catch (Exception e)
                {
                    // The first failed copy stops the loop, and files copied before it stay in the
                    // destination.
                    throw new Exception($"Error copy file '{file}'", e);
                }
            }
        }

        public static MinecraftSettings GetMinecraftSettings()
        {
            // Either file may be missing or unreadable and come back as null; MergeSettings then
            // starts from a fresh MinecraftSettings, so the result is never null.
            var defaultSettings = GetMinecraftDefaultSettings();
            var userSettings = GetMinecraftUserSettings();
            var settings = MergeSettings(defaultSettings, userSettings);
            VerifyMinecraftInstallFolder(settings);
            return settings;
        }

        /// <summary>
        /// Any exception here, including a missing or malformed MinecraftGameInstance.json, is
        /// logged and swallowed, and the settings keep whatever values they already had.
        /// </summary>
        private static void VerifyMinecraftInstallFolder(MinecraftSettings settings)
        {
            try
            {
                if (MinecraftRootExists(settings))
                {
                    return;
                }
                FileInfo file = new FileInfo(GetTwitchInstanceFile(kMinecraftGameInstance));
                var instances = JArray.Parse(File.ReadAllText(file.FullName));
                foreach (JToken item in instances)
                {
                    // The first entry whose installPath contains "instances" in any letter case
                    // decides the root, and later entries are ignored.
                    string installPath = item["installPath"]?.ToString();
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        // The index is found on the lower-cased copy but used to cut the original
                        // string. For example, "/home/Minecraft/Instances/Pack" gives the root
                        // "/home/Minecraft/", with the trailing separator kept.
                        var folderRootIndex = installPath?.ToLower().IndexOf("instances") ?? -1;
                        if(folderRootIndex >= 0)
                        {
                            var minecraftRoot = installPath.Substring(0, folderRootIndex);
                            settings.MinecraftRoot = minecraftRoot;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    // Logging is wrapped in its own try so that a failure while logging cannot
                    // escape from settings verification.
                    Logger.Error(e, "Verify Minecraft install folder error");
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns true only when both folders exist. A null path makes DirectoryInfo throw, and
        /// that case is reported as false.
        /// </summary>
        private static bool MinecraftRootExists(MinecraftSettings settings)
        {
            try
            {
                if (new DirectoryInfo(settings.MinecraftRoot).Exists && new DirectoryInfo(settings.InstallRoot).Exists)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        private static string GetTwitchInstanceFolder()
        {

            string legacyLocation = Path.Combine(GetTwitchInstalledLocation(), "GameInstances");
            if (!Directory.Exists(legacyLocation)) throw new Exception($"Twitch Dratavo location '{legacyLocation}' is empty ");
            return legacyLocation;
        }

        private static string GetTwitchInstanceFile(string file)
        {
            return Path.Combine(GetTwitchInstanceFolder(), file);
        }

        /// <summary>
        /// Builds the macOS layout &lt;Personal&gt;/Library/Application Support/Twitch, and no
        /// other platform path is tried.
        /// </summary>
        private static string GetTwitchInstalledLocation()
        {
            string locationMacOs = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library"), "Application Support"), "Twitch");

            return locationMacOs;
        }

        private static MinecraftSettings GetMinecraftDefaultSettings()
        {
            return GetMinecraftSettingsFromFile(kMinecraftDefaultSettings);
        }
        private static MinecraftSettings GetMinecraftUserSettings()
        {
            return GetMinecraftSettingsFromFile(kMinecraftUserSettings);
        }
        /// <summary>
        /// Returns null both when the file is absent and when its contents fail to parse, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        private static MinecraftSettings GetMinecraftSettingsFromFile(string file)
        {
            string filePath = Path.Combine(GetTwitchInstalledLocation(), file);
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                return MinecraftSettings.FromJson(File.ReadAllText(filePath));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The defaults object itself is changed and returned, and Assign copies the user values
        /// onto it.
        /// </summary>
        private static MinecraftSettings MergeSettings(MinecraftSettings defaultSettings, MinecraftSettings userSettings)
        {
            MinecraftSettings settings = defaultSettings ?? new MinecraftSettings();
            settings.Assign(userSettings);
            return settings;
        }
    }
}
