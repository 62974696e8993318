/*
 * Base install task for mod loader installers. At construction it keeps the target instance and
 * loader version and derives a unique temporary download path. VersionPath joins the configured
 * version root with ProfileName, which comes from the loader version's Name unless a subclass
 * overrides it. OnFilesFreed is a virtual hook that removes the temporary archive, and
 * ShouldClearJarLocation is a hook that defaults to false.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System;
using System.IO;

namespace Dratavo.Games.Minecraft.Installers
{
    public abstract class ModloaderInstallerProvider : BaseInstallTask
    {
        protected MinecraftGameInstance _instance;

        protected MinecraftModLoaderVersion _modloader;

        protected ModloaderInstallerProvider(IInstallTask parentInstallTask,
            MinecraftModLoaderVersion modLoader,
            MinecraftGameInstance instance)
            : base(parentInstallTask)
        {
            // Any exception here is logged and swallowed, so the provider is still created. For
            // example, a null modLoader makes _modloader.Filename throw after both fields are
            // assigned, which leaves DownloadFilePath null.
            try
            {
                _modloader = modLoader;
                _instance = instance;

                var guid = Guid.NewGuid();
                var guidString = guid.ToString();
                // Each provider gets a fresh GUID folder under the temp path, giving
                // <temp>/<guid>/<Filename>, so two providers with the same file name get different
                // paths. The folder itself is not created here.
                DownloadFilePath = Path.Combine(Path.GetTempPath(), guidString, _modloader.Filename);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error during ModLoadInstaller construction");
            }
        }

        protected virtual string VersionPath
        {
            get
            {
                // Reads the version root from settings on every access and appends ProfileName, so
                // a settings change shows up on the next read.
                return Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.VersionRoot), ProfileName);
            }
        }

        protected virtual string ProfileName
        {
            get
            {
                return _modloader.Name;
            }
        }

        protected MinecraftModLoaderVersion Modloader
        {
            get
            {
                return _modloader;
            }
            set
            {
                // Setting this changes what ProfileName and VersionPath return, but it does not
                // recompute DownloadFilePath.
                _modloader = value;
            }
        }

        protected string DownloadFilePath { get; set; }

        /// <summary>
        /// Whether this provider installs the loader itself rather than adding to another one.
        /// </summary>
        public virtual bool IsPrimary => false;

        public virtual string GetProfileName() => ProfileName;

        /// <summary>
        /// Deletes only the archive file, not its GUID folder. Failures are logged and not
        /// rethrown, so cleanup never fails the task.
        /// </summary>
        protected virtual void OnFilesFreed()
        {
            try
            {
                Logger.Info("Deleting temporary modloader archive");
                File.Delete(DownloadFilePath);
            }
            catch (FileNotFoundException)
            {
                // this is fine - nothing to delete.
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error deleting modloading archive");
            }
        }

        /// <summary>
        /// NeoForgeInstallerProvider overrides this to return true.
        /// </summary>
        public virtual bool ShouldClearJarLocation()
        {
            return false;
        }
    }
}
