using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.Extensions;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json.Linq;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Games.Minecraft.Installers
{
    /// <summary>
    /// Provider for the oldest Forge versions (direct legacy install): the Forge archive is
    /// injected into the Minecraft jar and kept as the instance's jarmods/forge.zip.
    /// </summary>
    public class ForgeJarInstallerProvider : ForgeProviderBase
    {
        public delegate ForgeJarInstallerProvider Factory(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance);

        private readonly IFileDownloadService _fileDownloadService;

        public ForgeJarInstallerProvider(IFileDownloadService fileDownloadService, IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance)
            : base(fileDownloadService, rootInstallTask, modLoader, instance)
        {
            _fileDownloadService = fileDownloadService;
        }

        public override bool IsPrimary => true;

        protected override async Task<object> OnRunAsync()
        {
            SetStatus(L.Minecraft_InstallStep_Downloading_Modloader.FormatWith(_modloader.Name), "Downloading Modloader...");
            // The backup of the jar exists once Forge was injected, so the install is done.
            if (File.Exists(_instance.MinecraftVersionJarOriginal))
            {
                return null;
            }
            File.Copy(_instance.MinecraftVersionJar, _instance.MinecraftVersionJarOriginal);
            await _fileDownloadService.DownloadAsync(new Uri(_modloader.DownloadUrl.FixBadCdnDomain()), DownloadFilePath, OperationContext);
            await ProcessForgeDownloadAsync();
            await DoPostInstallTasksAsync();
            return null;
        }

        /// <summary>
        /// Extracts the downloaded archive, injects it into the jar, renames the version and keeps
        /// the archive in the instance's jarmods folder.
        /// </summary>
        private async Task ProcessForgeDownloadAsync()
        {
            var zipFile = new FileInfo(DownloadFilePath);
            var extractionFolder = new DirectoryInfo(Path.Combine(zipFile.DirectoryName, Path.GetFileNameWithoutExtension(zipFile.Name)));
            try
            {
                extractionFolder.Create();
                SetStatus(L.Minecraft_InstallTask_Step_ExtractingMask.FormatWith(_modloader.Name), "Extracting modloader...");
                await UnzipAsync(zipFile, extractionFolder);

                SetStatus(L.Minecraft_InstallTask_Step_FinalizingMask.FormatWith(_modloader.Name), "Installing modloader...");
                JarHelper.InjectFolder(_instance.MinecraftVersionJarOriginal, extractionFolder.FullName);
                JarHelper.ClearMetaInf(_instance.MinecraftVersionJarOriginal);
                var json = JObject.Parse(File.ReadAllText(_instance.MinecraftVersionJson));
                json["id"] = ProfileName;
                File.WriteAllText(_instance.MinecraftVersionJson, json.ToString());
                var jarmods = Directory.CreateDirectory(Path.Combine(_instance.InstallPath, "jarmods")).FullName;
                File.Copy(DownloadFilePath, Path.Combine(jarmods, "forge.zip"), true);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
            finally
            {
                if (extractionFolder.Exists)
                {
                    await DeleteFolderAsync(extractionFolder, ignoreCancellation: true, ignoreExceptions: true);
                }
            }
        }
    }
}
