/*
 * Installs the Fabric mod loader for an instance. The constructor requires a non-empty version
 * JSON and passes it through FixBadCdnDomain before parsing. Running the task downloads each
 * library that has a URL into its Maven-style library path, skipping files that already exist with
 * content. Finally, it writes the modloader's version JSON to the instance's version JSON path.
 */
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.Installers
{
    public class FabricInstallerProvider : ModloaderInstallerProvider
    {
        public delegate FabricInstallerProvider Factory(
            IInstallTask rootInstallTask,
            MinecraftModLoaderVersion modLoader,
            MinecraftGameInstance instance);

        readonly MinecraftVersionJson _versionJson;
        readonly IFileDownloadService _fileDownloadService;

        public FabricInstallerProvider(
            IFileDownloadService fileDownloadService,
            IInstallTask rootInstallTask,
            MinecraftModLoaderVersion modLoader,
            MinecraftGameInstance instance)
            : base(rootInstallTask, modLoader, instance)
        {
            // Both null and empty throw an ArgumentNullException named "modLoader.VersionJson".
            if (modLoader.VersionJson.IsNullOrEmpty())
            {
                throw new ArgumentNullException($"{nameof(modLoader)}.{nameof(modLoader.VersionJson)}");
            }

            // Only the parsed copy goes through FixBadCdnDomain; the file written after the
            // downloads is Modloader.VersionJson itself.
            var versionJson = modLoader.VersionJson.FixBadCdnDomain();
            _versionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(versionJson);
            _fileDownloadService = fileDownloadService;
        }

        protected override async Task<object> OnRunAsync()
        {
            await InstallLibsAsync();

            return null;
        }

        public override bool ShouldClearJarLocation()
        {
            return true;
        }

        async Task InstallLibsAsync()
        {
            // Libraries without a URL are neither downloaded nor counted in the total.
            var libraries = _versionJson.Libraries.Where(l => !l.Url.IsNullOrEmpty()).ToList();
            var totalFileCount = libraries.Count;
            var counter = 0;

            foreach (var lib in libraries)
            {
                var package = new MavenPackageString(lib.Name, extension: "jar");

                var urlString = GetLibDownloadUrl(lib, package);

                var file = new FileInfo(Path.Combine(package.LibPath, package.FileName));

                // The counter advances before the existence check, so skipped libraries still move
                // the shown progress, for example from 3 of 10 to 4 of 10.
                SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_InstallLibraryMask.FormatWith(_modloader.Name, ++counter, totalFileCount, package.FileName), "Installing libraries...");

                // A zero-length file is treated as missing and downloaded again.
                if (file.Exists && file.Length > 0)
                {
                    Logger.Debug("Library exists, skipping", file);
                    continue;
                }

                await _fileDownloadService.DownloadAsync(urlString, file.FullName, OperationContext);
            }

            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_FinalizingMask.FormatWith(_modloader.Name), "Finalizing...");

            File.WriteAllText(_instance.MinecraftVersionJson, Modloader.VersionJson);
        }

        /// <summary>
        /// Joins the repository base and the package's relative path with exactly one slash: a
        /// missing trailing slash is added to the base, and a leading slash is stripped from the
        /// relative part. The result must form an absolute URI.
        /// </summary>
        private static Uri GetLibDownloadUrl(MinecraftVersionJson.Library lib, MavenPackageString package)
        {
            var url = lib.Url;

            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            var relativeUrl = package.RelativeUrlString.StartsWith("/")
                ? package.RelativeUrlString.Substring(1)
                : package.RelativeUrlString;

            return new Uri(url + relativeUrl, UriKind.Absolute);
        }
    }
}
