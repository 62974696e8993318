/*
 * Repairs a Minecraft instance by deleting its installed version and reinstalling it. The
 * constructor points the instance's install token at this task's token. OnRunAsync parses the mod
 * loader's version JSON when one is present, removes that loader's downloadable libraries and the
 * instance's version folder, then runs MinecraftVersionInstallTask for the same instance.
 * OnCompletedAsync publishes a completion event through MinecraftPubSub for success, error and app
 * shutdown.
 */
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using FenlaLia.Contract.Minecraft;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Common.Retry.Strategy;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Common.Extensions;
using Dratavo.Games.Minecraft.Models;
using System.IO;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Common.IO;
using Newtonsoft.Json;
namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftRepairVersionInstallTask : BaseInstallTask
    {

        public MinecraftRepairVersionInstallTask(IInstallTask rootTask, MinecraftGameInstance instance) : base(rootTask)
        {
            _minecraftInstance = instance;
            // From here on the instance reports its progress through this task's token.
            _minecraftInstance.InstallToken = Token;
        }

        private MinecraftGameInstance _minecraftInstance;
        private MinecraftVersionJson _versionJson;
        private MinecraftModLoaderVersion _modLoader;

        protected override async Task<object> OnRunAsync()
        {

            Token.IsActive = true;
            _modLoader = _minecraftInstance.BaseModLoader;
            if(_modLoader != null && _modLoader.VersionJson != null)
            {
                // The JSON goes through FixBadCdnDomain before parsing. _versionJson stays null
                // when there is no loader or no JSON, and that skips library removal.
                var json = _modLoader.VersionJson.FixBadCdnDomain();

                _versionJson = JsonConvert.DeserializeObject<MinecraftVersionJson>(json);
            }

            await DoRemoveExistingVersionAsync();
            await DoMinecraftVersionInstallAsync();

            // Only reached on success; on error or shutdown, OnCompletedAsync clears IsActive
            // instead.
            Token.IsActive = false;

            return _minecraftInstance;
        }

        /// <summary>
        /// Successful, Error and AppShutdown each raise one event, and any other reason raises
        /// none. Errors carry the exception message or a default text, and report
        /// NotEnoughSpaceOnTheDisk when the exception is disk-full.
        /// </summary>
        protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            if (args.Reason == OperationCompletionReason.Successful)
            {
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _minecraftInstance.Guid.ToString(), _minecraftInstance, OperationErrorReason.General));
            }

            if (args.Reason == OperationCompletionReason.Error)
            {
                var errorMessage = args.Exception != null ? args.Exception.Message : "Minecraft repair operation failed.";
                _minecraftInstance.InstallToken.IsActive = false;
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, errorMessage, _minecraftInstance.Guid.ToString(), _minecraftInstance, global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(args.Exception) ? OperationErrorReason.NotEnoughSpaceOnTheDisk : OperationErrorReason.General));
            }

            if (args.Reason == OperationCompletionReason.AppShutdown)
            {
                _minecraftInstance.InstallToken.IsActive = false;
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, _minecraftInstance.Guid.ToString(), _minecraftInstance, OperationErrorReason.General));
            }

            return Task.CompletedTask;
        }

        private async Task DoRemoveExistingVersionAsync()
        {
            if (_modLoader != null && _versionJson != null)
            {
                DoRemoveLibs();
            }
            await DoRemoveVersionFolderAsync();
        }

        private void DoRemoveLibs()
        {
            if (_versionJson == null || _versionJson.Libraries == null)
            {
                return;
            }
            
            // Only libraries with a Url are deleted; the others stay in place.
            var libraries = _versionJson.Libraries.Where(l => l.Url != null).ToArray();
            if (libraries.Length == 0)
            {
                return;
            }
            
            StatusTitle = "Removing Libraries...";
            Progress = 0;
            // Integer division, so three libraries give 33; the zero check above keeps the divisor
            // positive.
            var libraryPercent = 100 / libraries.Count();

            // Each file path is built from the library's Maven name, and files that are already
            // gone are skipped.
            var libPaths = libraries.Select(lib => new MavenPackageString(lib.Name));
            foreach (var path in libPaths)
            {
                Logger.Info("Deleting lib: " + path.FullPath);
                if (File.Exists(path.FullPath))
                    File.Delete(path.FullPath);
            }
        }
        
        private async Task DoRemoveVersionFolderAsync()
        {
            StatusTitle = "Removing Version folder...";
            var dirInfo = new DirectoryInfo(_minecraftInstance.ProfileVersionPath);
            // Deletes the whole ProfileVersionPath folder through the base class before the
            // reinstall.
            await DeleteFolderAsync(dirInfo);
        }

        private async Task DoMinecraftVersionInstallAsync()
        {
            try
            {
                // The two-argument constructor reuses the instance's own BaseModLoader, so the
                // repaired version keeps its loader. Any failure is rethrown with
                // CannotVerifyMinecraftVersion.
                var minecraftVersionInstallTask = new MinecraftVersionInstallTask(this, _minecraftInstance);
                await minecraftVersionInstallTask.RunImmediatelyAsync();
            }
            catch (Exception e)
            {
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion, "Could not install Minecraft version.");
            }
        }
    }
}
