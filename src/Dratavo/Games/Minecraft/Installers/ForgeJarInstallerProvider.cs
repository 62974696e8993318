/*
 * Downloads a Forge archive, unpacks it into a temporary folder and merges those files into the
 * jar at MinecraftVersionJarOriginal, then removes that jar's META-INF entries. OnRunAsync uses
 * that file as a marker: if it already exists nothing is done, otherwise it is first copied from
 * MinecraftVersionJar. After the merge, the version JSON's id is set to ProfileName and the
 * archive is kept as jarmods/forge.zip under the install path. The temporary folder is deleted
 * whether the steps succeed or fail.
 */
using System;
using System.IO;
using System.Net.Http;

using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.FenlaLia.Localization;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Logging;
using Dratavo.Common;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Games.Minecraft.Installers
{
    /// <summary>
    /// Provider responsible for injecting Forge into a Minecraft.jar to launch the game.
    /// </summary>
    public class ForgeJarInstallerProvider : ForgeProviderBase
    {
        /// <summary>
        /// Takes the same arguments as the constructor except the download service.
        /// </summary>
        public delegate ForgeJarInstallerProvider Factory(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance installer);

        private readonly IFileDownloadService _fileDownloadService;

        public ForgeJarInstallerProvider(IFileDownloadService fileDownloadService, IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance installer)
            : base(fileDownloadService, rootInstallTask, modLoader, installer)
        {
            _fileDownloadService = fileDownloadService;
        }

        /// <summary>
        /// This provider is a primary provider.
        /// </summary>
        public override bool IsPrimary => true;

        /// <summary>
        /// Executes the provider.
        /// </summary>
        /// <returns>Not used.</returns>
        protected override async Task<object> OnRunAsync()
        {
            // Set before the marker check, so a run that returns early still reports this status.
            SetStatus(
                L.Minecraft_InstallStep_Downloading_Modloader.FormatWith(_modloader.Name),
                "Downloading Modloader...");
            // Check if the backup of the jar exists, which would mean Forge was already installed or our vanilla install permissions was fine
            if (File.Exists(_instance.MinecraftVersionJarOriginal))
                return null;
            // Made before the download; if a step below fails, this copy is removed so a later run
            // tries again.
            File.Copy(_instance.MinecraftVersionJar, _instance.MinecraftVersionJarOriginal);
            try
            {
                var url = _modloader.DownloadUrl.FixBadCdnDomain();
                // A malformed URL makes new Uri throw inside the try, so the marker copy is
                // removed as well.
                await _fileDownloadService.DownloadAsync(new Uri(url), DownloadFilePath, OperationContext);
                await ProcessForgeDownloadAsync(DownloadFilePath);
            }
            catch
            {
                File.Delete(_instance.MinecraftVersionJarOriginal);
                throw;
            }
            // Reached only when download and processing finished without throwing.
            await DoPostInstallTasksAsync();
            return null;
        }

        /// <summary>
        /// Installs the modloader zip once downloaded.
        /// </summary>
        private async Task ProcessForgeDownloadAsync(object path)
        {
            // Stays null if an exception occurs before the folder is built, which the finally
            // block checks.
            DirectoryInfo extractionFolder = null;
            try
            {
                var zipFile = new FileInfo(DownloadFilePath);

                if (zipFile.DirectoryName == null)
                {
                    throw new Exception("No directory name..aborting install");
                }

                // For "forge-1.7.zip" in folder D this gives D/forge-1.7; Replace removes every
                // occurrence of the extension text, not only the final one.
                extractionFolder = new DirectoryInfo(Path.Combine(zipFile.DirectoryName, zipFile.Name.Replace(zipFile.Extension, string.Empty)));
                extractionFolder.Create();

                SetStatus(
                    L.Minecraft_InstallTask_Step_ExtractingMask.FormatWith(_modloader.Name),
                    "Extracting modloader...");
                
                await UnzipAsync(new FileInfo(DownloadFilePath), extractionFolder);
                
                SetStatus(
                    L.Minecraft_InstallTask_Step_FinalizingMask.FormatWith(_modloader.Name),
                    "Installing modloader...");
                // Injection comes before ClearMetaInf, so META-INF entries that come from the
                // extracted folder are removed too.
                JarHelper.InjectFolder(_instance.MinecraftVersionJarOriginal, extractionFolder.FullName);
                JarHelper.ClearMetaInf(_instance.MinecraftVersionJarOriginal);
                // Only the id property is replaced; the rest of the JSON is written back
                // unchanged.
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(_instance.MinecraftVersionJson));
                json["id"] = ProfileName;
                File.WriteAllText(_instance.MinecraftVersionJson, json.ToString());
                // CreateDirectory returns the existing folder if it is already there.
                var jarmodFolderPath = Directory.CreateDirectory(Path.Combine(_instance.InstallPath, "jarmods")).FullName;
                var targetFile = Path.Combine(jarmodFolderPath, "forge.zip");

                // Overwrite is on, so a repeated install replaces an earlier forge.zip.
                File.Copy(DownloadFilePath, targetFile, true);
                
            }
            catch (Exception e)
            {
                // Logged and rethrown so the caller's catch still removes the marker copy.
                Logger.Error(e);
                throw;
            }
            finally
            {
                if (extractionFolder != null && extractionFolder.Exists)
                    await DeleteFolderAsync(extractionFolder, ignoreCancellation: true, ignoreExceptions: true);
            }
        }
    }
}
