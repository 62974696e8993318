/*
 * Shared install steps for Forge-family mod loader providers, built on ModloaderInstallerProvider.
 * Subclasses call DoPostInstallTasksAsync after their own install work. For game versions 1.0 to
 * 1.2 it first puts a bundled legacy launcher library into the instance's version JSON, then
 * downloads every extra file listed in the mod loader's AdditionalFilesJson. Each file's install
 * location has its placeholder tokens replaced with configured folders and is rejected unless it
 * resolves inside one of them. Most failures are logged under the shared Logger category and
 * rethrown; only the Luxor crediting step logs a warning and lets the install continue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;
using Strings = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

// ReSharper disable once CheckNamespace
namespace Dratavo.Games.Minecraft.Installers
{
    /// <summary>
    ///     Base class for forge provider
    /// </summary>
    public abstract class ForgeProviderBase : ModloaderInstallerProvider
    {
        protected ForgeProviderBase(IFileDownloadService fileDownloadService, IInstallTask installTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance)
            : base(installTask, modLoader, instance)
        {
            _fileDownloadService = fileDownloadService;
        }
        protected static readonly LogCategory Logger = new LogCategory("Minecraft - Forge Installer");

        /// <summary>
        /// Used only by InstallAdditionalFilesAsync for the per-file downloads.
        /// </summary>
        private readonly IFileDownloadService _fileDownloadService;
        
        /// <summary>
        /// Any failure other than cancellation is swallowed, so this step can never stop an
        /// install, while a cancelled install still stops here.
        /// </summary>
        protected static async Task TryFakeDownloadLuxorAsync(IFakeLuxorProjectDownloadService service, MinecraftGameInstance instance)
        {
            try
            {
                await service.FakeDownloadForgeLuxorProject(instance);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Logger.Warn(ex, "Failed to credit the Luxor project, continuing install");
            }
        }

        protected async Task DoPostInstallTasksAsync()
        {
            try
            {
                // The Version constructor needs at least "major.minor", so a one-part game version
                // throws and is logged and rethrown below. Example: "1.2.5" gives Major 1 and
                // Minor 2, which takes the legacy path, while "1.12.2" has Minor 12 and does not.
                Version gameVersion = new Version(_instance.GameVersion);
                if (gameVersion.Major == 1 && gameVersion.Minor <= 2)
                {
                    InstallLegacyLauncher();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error doing Forge post-install tasks");
                throw;
            }

            // This runs only when the legacy step did not throw.
            await InstallAdditionalFilesAsync();
        }

        private void InstallLegacyLauncher()
        {
            try
            {
                Logger.Info("Ancient version of Minecraft...installing Forge legacy launcher plugin (Jordan rocks!)");

                MavenPackageString package = new MavenPackageString("net.dratavo:legacylauncher:1.2");
                // The embedded resource is found by a name that contains the package's file name
                // and is extracted to the package's full path; First throws if no resource
                // matches.
                ResourceHelper.ExtractResourceFile(
                    ResourceHelper.GetResourceNames().ToList().First(r => r.Contains(package.GetFileName())), package.FullPath);

                MinecraftVersionJson json = MinecraftVersionJson.Load(_instance.MinecraftVersionJson);
                MinecraftVersionJson.Library origLib = json.Libraries.FirstOrDefault(l => l.Name.Equals("net.minecraft:launchwrapper:1.5"));
                // When the launchwrapper 1.5 library is present it is renamed in place, keeping
                // its position in the list; otherwise the legacy launcher is inserted first.
                if (origLib != null)
                {
                    origLib.Name = "net.dratavo:legacylauncher:1.2";
                }
                else
                {
                    json.Libraries.Insert(0, new MinecraftVersionJson.Library { Name = "net.dratavo:legacylauncher:1.2" });
                }

                json.Save(_instance.MinecraftVersionJson);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to install legacy launcher");
                throw;
            }
        }

        protected async Task InstallAdditionalFilesAsync()
        {
            if (_modloader.AdditionalFilesJson == null)
            {
                return;
            }
            
            // One download per entry, in array order, each awaited before the next. An empty array
            // downloads nothing.
            MinecraftModLoaderFile[] additionalFiles = JsonConvert.DeserializeObject<MinecraftModLoaderFile[]>(_modloader.AdditionalFilesJson);
            int totalCount = additionalFiles.Length;
            int current = 0;
            
            foreach (MinecraftModLoaderFile installFile in additionalFiles)
            {
                // The counter is incremented before formatting, so three files report 1/3, 2/3 and
                // 3/3.
                SetStatus(Strings.Minecraft_InstallTask_Step_DownloadLibraryMask.FormatWith(++current, totalCount), "Downloading libraries...");
                await _fileDownloadService.DownloadAsync(new Uri(installFile.DownloadUrl), DetokenizeMinecraftInstallLocation(installFile), OperationContext);
            }
        }

        protected string DetokenizeMinecraftInstallLocation(MinecraftModLoaderFile installFile)
        {
            // This changes the caller's object, so the normalized forward-slash form is also what
            // the error message below shows.
            installFile.InstallLocation = installFile.InstallLocation.Replace("\\", "/");
            var tokens = new Dictionary<string, string>
            {
                {"{instanceroot}", ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot).TrimEnd(Path.DirectorySeparatorChar)},
                {"{installroot}", ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot).TrimEnd(Path.DirectorySeparatorChar)},
                {"{versionroot}", ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.VersionRoot).TrimEnd(Path.DirectorySeparatorChar)},
                {"{profileversion}", _instance.ProfileVersion},
                {"{instancefolder}", _instance.InstallPath.TrimEnd(Path.DirectorySeparatorChar)},
                {"{instancename}", _instance.Name},
                {"{filename}", Path.GetFileName(new Uri(installFile.DownloadUrl).LocalPath)}
            };
            // Tokens are replaced in dictionary order. Example: "{instancefolder}/mods/{filename}"
            // with a URL ending in "foo.jar" becomes "<instance path>/mods/foo.jar".
            string location = tokens.Aggregate(installFile.InstallLocation, (c, token) => c.Replace(token.Key, token.Value));

            // GetFullPath resolves ".." segments, so "{instancefolder}/../x" resolves outside the
            // instance folder and is rejected unless it falls inside another root. Roots with
            // empty settings are skipped.
            string fullPath = Path.GetFullPath(location);
            string[] rootTokens = { "{instanceroot}", "{installroot}", "{versionroot}", "{instancefolder}" };
            bool insideRoot = rootTokens
                .Select(t => tokens[t])
                .Where(r => !string.IsNullOrEmpty(r))
                .Any(r => IsWithinFolder(fullPath, r));
            if (!insideRoot)
            {
                throw new InvalidDataException($"Install location '{installFile.InstallLocation}' is outside the Minecraft folders");
            }

            return location;
        }

        private static bool IsWithinFolder(string fullPath, string folder)
        {
            // The trailing separator keeps a sibling folder from matching. Example: the folder
            // "C:\Games\Inst" does not contain "C:\Games\Instance2\a.jar". The folder path itself
            // also does not count as inside. The comparison ignores case.
            string baseFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }
        
        protected void StripJarDownloadKey()
        {
            try
            {
                // The version JSON is loaded and saved again unchanged by this method. Any failure
                // is rethrown as InstallTaskFailedException.
                MinecraftVersionJson json = MinecraftVersionJson.Load(_instance.MinecraftVersionJson);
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
