/*
 * Base for Forge installers that runs the steps after the main install. DoPostInstallTasks adds a
 * legacy launcher for Minecraft 1.0–1.2 and then downloads the loader's extra files. Each extra
 * file's install path has its tokens filled from the launcher settings and the instance, and is
 * checked to lie under a Minecraft root before it is downloaded. The legacy step and
 * StripJarDownloadKey both load and save the instance's version JSON.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.ServiceClients;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dratavo.FenlaLia.Localization;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Minecraft.Installers
{
    /// <summary>
    /// Provides base methods for Forge installation between old and new methods based on
    /// https://www.minecraftforum.net/forums/mapping-and-modding-java-edition/minecraft-mods/1272007-forge-how-to-install-forge-using-the
    /// </summary>
    public abstract class ForgeProviderBase : ModloaderInstallerProvider
    {
        /// <summary>
        /// Static, so every Forge installer subclass logs under this one category.
        /// </summary>
        protected static readonly LogCategory Logger = new LogCategory("Minecraft - Forge Installer");

        protected ForgeProviderBase(IInstallTask installTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance) : base(installTask, modLoader, instance) { }

        protected void DoPostInstallTasks()
        {
            try
            {
                // Install extra launch parameters for older versions
                var instanceVersion = new Version(_instance.GameVersion);
                // Only versions with major 1 and minor at most 2 match: "1.2.5" gives Major 1,
                // Minor 2 and installs the launcher, while "1.12.2" gives Minor 12 and skips it. A
                // version string without a dot makes the Version constructor throw, and the catch
                // below logs that.
                if (instanceVersion.Major == 1 && instanceVersion.Minor <= 2)
                    InstallLegacyLauncher();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error doing Forge post-install tasks");
                throw;
            }

            // Outside the try, so failures here reach the caller without being logged by this
            // method.
            InstallAdditionalFiles();
        }

        /// <summary>
        /// Installs LegacyLauncher and updates the version.json to use it if it did not already
        /// exist.
        /// </summary>
        private void InstallLegacyLauncher()
        {
            try
            {
                // Installing legacy launcher requires ancient parameters (I.e. directory) during launch
                Logger.Info("Ancient version of Minecraft...installing Forge legacy launcher plugin (Quillan rocks!)");
                var package = new MavenPackageString("net.dratavo:legacylauncher:1.2");
                // First throws if no embedded resource name contains the package's file name.
                ResourceHelper.ExtractResourceFile(ResourceHelper.GetResourceNames().ToList().First(r => r.Contains(package.GetFileName())), package.FullPath);

                // Update json with one that lists that Launcher as the main class to launch
                var json = MinecraftVersionJson.Load(_instance.MinecraftVersionJson);
                json.MainClass = "net.dratavo.launch.Launcher";
                // The name must match exactly. If it does, the launchwrapper entry is renamed in
                // place. Otherwise the legacy launcher is inserted at index 0, at the front of the
                // library list.
                var library = json.Libraries.FirstOrDefault(l => l.Name.Equals("net.minecraft:launchwrapper:1.5"));
                if (library != null)
                    library.Name = "net.dratavo:legacylauncher:1.2";
                else
                    json.Libraries.Insert(0, new MinecraftVersionJson.Library { Name = "net.dratavo:legacylauncher:1.2" });

                json.Save(_instance.MinecraftVersionJson);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to install legacy launcher");
                throw;
            }
        }

        protected void InstallAdditionalFiles()
        {
            // No check for JSON because we only write it if there are any
            if (_modloader.AdditionalFilesJson == null)
                return;
            // The string must hold a JSON array; each element gives a download URL and a tokenized
            // install location.
            var additionalFiles = Newtonsoft.Json.JsonConvert.DeserializeObject<MinecraftModLoaderFile[]>(_modloader.AdditionalFilesJson);

            int dlCount = additionalFiles.Length;
            int i = 0;

            // Download additional files into position
            foreach (var additionalFile in additionalFiles)
            {
                i++;
                // The status shows a 1-based position, so with three files it reads 1 of 3, then 2
                // of 3, then 3 of 3.
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_DownloadLibraryMask.FormatWith(i, dlCount), "Downloading libraries...");
                // Download file to its install location, replacing tokens
                Download
                (
                    new Uri(additionalFile.DownloadUrl, UriKind.Absolute),
                    EnsureWithinMinecraftRoots(DetokenizeMinecraftInstallLocation(additionalFile))
                );
            }
        }

        /// <summary>
        /// Returns the path it was given, not the full path. It throws InvalidDataException when
        /// the resolved path lies under none of the configured roots.
        /// </summary>
        private string EnsureWithinMinecraftRoots(string location)
        {
            var fullPath = Path.GetFullPath(location);
            var roots = new[]
            {
                ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot),
                ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot),
                ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.VersionRoot),
                _instance.InstallPath
            };
            foreach (var root in roots)
            {
                // Unset roots are skipped, so an empty setting never matches every path.
                if (string.IsNullOrEmpty(root))
                    continue;
                // The root gets exactly one trailing separator. For example, root "C:\Mc" becomes
                // "C:\Mc\", so "C:\McOther\a.jar" does not match, but "C:\Mc\libs\a.jar" does. The
                // comparison ignores case.
                var rootPath = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                    return location;
            }
            throw new InvalidDataException("Install location is outside the Minecraft folders: " + location);
        }

        protected string DetokenizeMinecraftInstallLocation(MinecraftModLoaderFile installFile)
        {
            // Key = Token, Value = User or Backend Value to fill in
            var tokens = new Dictionary<string, string>();
            // Trailing separators are trimmed so templates like "{instanceroot}\mods" do not end
            // up with a doubled separator.
            tokens.Add("{instanceroot}", ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot).TrimEnd(Path.DirectorySeparatorChar));
            tokens.Add("{installroot}", ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot).TrimEnd(Path.DirectorySeparatorChar)); // For modifying base game (youtube mod, for example)
            tokens.Add("{versionroot}", ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.VersionRoot).TrimEnd(Path.DirectorySeparatorChar));
            tokens.Add("{profileversion}", _instance.ProfileVersion);
            tokens.Add("{instancefolder}", _instance.InstallPath.TrimEnd(Path.DirectorySeparatorChar)); // For adding library under instance
            tokens.Add("{instancename}", _instance.Name);
            // Can be used to detokenize the tweakClass
            tokens.Add("{filename}", Path.GetFileName(new Uri(installFile.DownloadUrl).LocalPath)); // Example: https://files.minecraftforge.net/fmllibs/argo-3.2.1.jar -> argo-3.2.1.jar
                                                                                                    // Replace each token ("{blah}") with a value
            return (tokens.Aggregate(installFile.InstallLocation, (c, token) =>
                c.Replace(token.Key, token.Value)));
        }

        /// <summary>
        /// Loads the version JSON and writes it back through the MinecraftVersionJson model. Any
        /// failure is logged and rethrown as an InstallTaskFailedException that wraps the original
        /// exception.
        /// </summary>
        protected void StripJarDownloadKey()
        {
            try
            {
                var json = MinecraftVersionJson.Load(_instance.MinecraftVersionJson);
                json.Save(_instance.MinecraftVersionJson);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw new InstallTaskFailedException(ex, null, "Error removing download key from version.json");
            }
        }
    }
}
