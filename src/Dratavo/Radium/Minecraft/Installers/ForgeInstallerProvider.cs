/*
 * Installs a Forge mod loader into a game instance. The constructor parses the loader's version
 * JSON and works out where the loader file belongs under the configured install root. Run then
 * downloads and moves the loader file, fetches its libraries, writes the version JSON into the
 * instance and runs the post-install tasks, in that order. Files already on disk are kept and not
 * fetched again, so a repeated run only fetches what is missing.
 */
namespace Dratavo.Radium.Minecraft.Installers
{
    using System;
    using System.IO;
    using System.Linq;
    using Dratavo.Common.Extensions;
    using Dratavo.Minecraft.Models;
    using Dratavo.Radium.Desktop;
    using Dratavo.Radium.Desktop.Models.Settings.Laguna;
    using Dratavo.Radium.InstallManagement;
    using Dratavo.Radium.Localization;
    using Dratavo.Radium.Minecraft.Models;
    using Newtonsoft.Json;
    using Path = System.IO.Path;

    public class ForgeInstallerProvider : ForgeProviderBase
    {
        private readonly ForgeInstallProfileVersionInfo _modloaderVersionProfile;
        private readonly string _librariesDestination;

        public bool IsPrimary
        {
            get { return true; }
        }

        public string GetProfileName()
        {
            return string.Format(Localization.L.Minecraft_InstallTask_Step_InstallerProfile_Name, _modloader.Name);
        }

        public ForgeInstallerProvider(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance) : base(rootInstallTask, modLoader, instance)
        {
            // The version JSON supplies the library list and is later written to the instance, so
            // nothing can proceed without it.
            if (modLoader.VersionJson.IsNullOrEmpty())
            {
                throw new ArgumentNullException("modLoader");
            }
            _modloaderVersionProfile = JsonConvert.DeserializeObject<ForgeInstallProfileVersionInfo>(modLoader.VersionJson);
            // LibrariesInstallLocation is formatted with the configured install root, and the
            // loader's filename is appended to the result.
            _librariesDestination = Path.Combine(modLoader.LibrariesInstallLocation.FormatWith(Laguna.Config(c => c.Settings.Minecraft.InstallRoot)), modLoader.Filename);
        }

        public override object Run()
        {
            // Libraries are installed after the loader file is in place, and the version JSON is
            // written only after every library is handled.
            EnsureModLoaderDownloaded();
            InstallLibraries();
            DoPostInstallTasks();
            return null;
        }
        
        private void EnsureModLoaderDownloaded()
        {
            // A file already at the destination counts as installed, so no download happens.
            if (File.Exists(_librariesDestination))
            {
                return;
            }

            SetStatus(Localization.L.Minecraft_InstallStep_Downloading_Modloader.FormatWith(_modloader.Name), "");

            Download(new Uri(_modloader.DownloadUrl, UriKind.Absolute), DownloadFilePath);
            var source = new FileInfo(DownloadFilePath);
            var destination = new FileInfo(_librariesDestination);

            // Checked again after the download: if the destination now exists, the downloaded file
            // stays at DownloadFilePath.
            if (!destination.Exists)
            {
                // MoveTo needs the target folder to exist, so any missing folder is created first.
                if (destination.Directory != null && !destination.Directory.Exists)
                {
                    destination.Directory.Create();
                }

                SetStatus(L.Minecraft_InstallTask_Step_InstallingMask.FormatWith(_modloader.Name), "");
                source.MoveTo(destination.FullName);
            }
        }

        private void InstallLibraries()
        {
            // Entries without a url are dropped here and are left out of the progress total.
            var installProfile = _modloaderVersionProfile.libraries.Where(il => !il.url.IsNullOrEmpty()).ToList();
            var count = installProfile.Count;
            var counter = 0;
            foreach (var il in installProfile)
            {
                // The counter advances before the package filter, so skipped packages still use up
                // a step; with five entries, the third shows as 3 of 5 even if the first two were
                // skipped.
                ++counter;
                MavenPackageString mps = new MavenPackageString(il.name);
                // Ordinal, case-sensitive match: libraries from these two packages are never
                // downloaded here.
                if (!mps.Package.Equals("net.minecraftforge") && !mps.Package.Equals("com.typesafe.akka"))
                {
                    string filename = mps.GetFileName();
                    SetStatus(L.Minecraft_InstallTask_Step_InstallLibraryMask.FormatWith(_modloader.Name, counter, count, filename), "");
                    // The library's Maven-relative path is resolved against its own base url.
                    var uri = new Uri(new Uri(il.url, UriKind.Absolute), mps.RelativeUrl);
                    var libDest = Path.Combine(mps.LibPath, mps.GetFileName());

                    // Libraries already present are skipped, so a rerun fetches only those still
                    // missing.
                    if (File.Exists(libDest))
                    {
                        Logger.Debug("Already downloaded library: {0}, skipping.", libDest);
                    }
                    else
                    {
                        Download(uri, libDest);
                    }
                }
            }
            SetStatus(L.Minecraft_InstallTask_Step_FinalizingMask.FormatWith(_modloader.Name), "");
            // Overwrites the instance's version JSON with the loader's, after all libraries are
            // done.
            File.WriteAllText(_instance.MinecraftVersionJson, Modloader.VersionJson);
        }
    }
}
