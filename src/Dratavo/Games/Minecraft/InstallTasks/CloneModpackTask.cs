/*
 * Clones an existing Minecraft install into a new profile. It resolves the requested mod loader by
 * name, then runs a child profile install task to build a fresh profile. After that it copies
 * saves, options.txt and servers.dat from the source install path into the new profile's folder.
 * OnRunAsync drives this sequence, and CopyUserFilesAsync runs the three copy steps in a fixed
 * order. Each copy step logs and swallows its own errors, except disk-full errors, which are
 * logged, published as a modpack installation failure and rethrown so the whole clone fails.
 */
using FenlaLia.Contract.Modpack;
using Dratavo.Common.IO;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Events.Modpacks;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using Dratavo.Model.Mapping;
using Dratavo.Radium.InstallManagement;
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Events;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class CloneModpackTask : BaseInstallTask
    {
        public delegate CloneModpackTask Factory(IInstallTask parentInstallTask, CloneModpackRequestModel args, string sourceInstallPath);

        private readonly ILogger _logger;
        private readonly IModelMapper _modelMapper;
        private readonly IModLoaderRepository _modLoaderRepository;
        private readonly CloneModpackRequestModel _args;
        private readonly IFileSystemService _fileSystemService;
        private readonly IEventBusService _eventBusService;

        private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        /// <summary>
        /// Folder the user files are copied from; a null or empty value makes every copy step
        /// return at once, so the clone gets only the fresh install.
        /// </summary>
        private readonly string _sourceInstallPath;

        public CloneModpackTask(
            ILogger logger,
            IModelMapper modelMapper,
            IModLoaderRepository modLoaderRepository,
            IFileSystemService fileSystemService,
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
            IEventBusService eventBusService,
            CloneModpackRequestModel args,
            string sourceInstallPath
        ) : base(null, default)
        {
            _logger = logger;
            _modelMapper = modelMapper;
            _modLoaderRepository = modLoaderRepository;
            _fileSystemService = fileSystemService;
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _eventBusService = eventBusService;
            _args = args;
            _sourceInstallPath = sourceInstallPath;
        }

        /// <summary>
        /// The new profile must be fully installed before user files are copied, since the copy
        /// targets profileInstallTask.InstallPath.
        /// </summary>
        protected override async Task<object> OnRunAsync()
        {
            // Stays null when no version is named, and that null is what the profile install task
            // receives as its mod loader.
            MinecraftModLoaderVersion modLoader = null;

            // An empty mod loader version clones as a vanilla profile; a named version that is not
            // in the collection fails the whole task.
            if (!_args.ModloaderVersionString.IsNullOrEmpty())
            {
                var modLoaderCollection = await _modLoaderRepository.GetCollectionAsync();

                // Matches on exact, case-sensitive Name; if several entries share a name, the
                // first in enumeration order is used.
                var modLoaderIndex = modLoaderCollection.Values.FirstOrDefault(m => m.Name == _args.ModloaderVersionString);

                if (modLoaderIndex == null)
                {
                    throw new Exception($"Modloader version {_args.ModloaderVersionString} does not exist.");
                }

                // The matched collection entry is only an index; the full mod loader version is
                // loaded from it here.
                modLoader = await _modLoaderRepository.GetModLoaderAsync(modLoaderIndex);
            }

            // This task is passed as the first argument. Mods are mapped to ProjectVersion[] only
            // when ModsToInstall is non-null, otherwise default is passed, and InstallSource is
            // cast to the domain enum.
            var profileInstallTask = _minecraftInstallTaskFactory.CreateProfileInstallTask(this, _args.Name, _args.GameVersion, modLoader, _args.ProfileImagePath, _args.GroupId, true, default, default, _args.ModsToInstall != null ? _modelMapper.Map<ProjectVersion[]>(_args.ModsToInstall) : default, (Dratavo.Domain.Games.InstallSource)_args.InstallSource);
            // Runs the child install inline and awaits it; if it throws, the exception leaves
            // OnRunAsync and no user files are copied.
            await (Task<object>)profileInstallTask.RunImmediatelyAsync();

            // InstallPath is read only after the install finishes, and it is the folder that
            // receives the copied files.
            await CopyUserFilesAsync(_sourceInstallPath, profileInstallTask.InstallPath);

            // A clone yields no result value for the task.
            return null;
        }

        /// <summary>
        /// Each step swallows its own errors except disk full; disk full is logged, published as a
        /// NoSpace failure and rethrown so the clone fails.
        /// </summary>
        public async Task CopyUserFilesAsync(string srcInstallPath, string targetInstallPath)
        {
            try
            {
                // Progress is set to 1 for the saves step; the options and server list steps later
                // set it to 99, so saves copying is reported near the start.
                SetProgressStatus("Copying saves...", "Copying saves...", 1);
                // Runs saves, then options, then the server list; a disk-full error in any step
                // skips the steps after it.
                await CloneSavesFolderAsync(srcInstallPath, targetInstallPath);
                await CloneOptionsFileAsync(srcInstallPath, targetInstallPath);
                await CloneServerListAsync(srcInstallPath, targetInstallPath);
            }
            catch (Exception ex) when (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
            {
                _logger.Error(ex, $"Failed to clone user files from {srcInstallPath} to {targetInstallPath}");
                // The reason is sent as the enum member's name string, not as the enum value.
                await _eventBusService.Publish(new ModpackInstallationFailedEvent(ex.Message, errorReason: OperationErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
                // A bare throw keeps the original stack trace and lets the error reach OnRunAsync,
                // failing the clone task.
                throw;
            }
        }

        /// <summary>
        /// Missing source path or saves folder is not an error; the clone simply has no saves.
        /// </summary>
        private async Task CloneSavesFolderAsync(string srcInstallPath, string targetInstallPath)
        {
            try
            {
                if (string.IsNullOrEmpty(srcInstallPath)) return;
                var savesFolder = System.IO.Path.Combine(srcInstallPath, "saves");
                // The check runs before any target path is built, so a source without saves leaves
                // the target untouched.
                if (!_fileSystemService.FolderExists(savesFolder)) return;

                var targetSavesPath = System.IO.Path.Combine(targetInstallPath, "saves");

                var source = new System.IO.DirectoryInfo(savesFolder);
                var target = new System.IO.DirectoryInfo(targetSavesPath);

                // Copies the whole saves tree under the same status text the caller already set.
                await CopyFolderAsync(source, target, "Copying saves...", false, false, true);
            }
            catch (Exception ex) when (!global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
            {
                // The filter lets disk-full errors bypass this catch so CopyUserFilesAsync can
                // report them; any other error ends only this step, and the options and server
                // list copies still run.
                _logger.Error(ex, $"Failed to clone saves folder from {srcInstallPath} to {targetInstallPath}");
                // Don't throw in this instance
            }
        }

        /// <summary>
        /// Copies options.txt so the clone keeps the source's game settings; a missing file is
        /// skipped.
        /// </summary>
        private async Task CloneOptionsFileAsync(string srcInstallPath, string targetInstallPath)
        {
            try
            {
                if (string.IsNullOrEmpty(srcInstallPath)) return;
                var optionsFile = System.IO.Path.Combine(srcInstallPath, "options.txt");
                if (!_fileSystemService.FileExists(optionsFile)) return;

                var targetOptionsPath = System.IO.Path.Combine(targetInstallPath, "options.txt");
                // Uses 99 because these small single-file copies come after the saves tree.
                SetProgressStatus("Copying options file...", "Copying options file...", 99);
                await _fileSystemService.CopyFileAsync(optionsFile, targetOptionsPath);
            }
            catch (Exception ex) when (!global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
            {
                // Disk-full errors skip this catch and reach the caller; the server list copy
                // still runs after any other failure here.
                _logger.Error(ex, $"Failed to clone options file from {srcInstallPath} to {targetInstallPath}");
                // Don't throw in this instance
            }
        }

        /// <summary>
        /// Copies servers.dat so the clone keeps the multiplayer server list; a missing file is
        /// skipped.
        /// </summary>
        private async Task CloneServerListAsync(string srcInstallPath, string targetInstallPath)
        {
            try
            {
                if (string.IsNullOrEmpty(srcInstallPath)) return;
                var serversFile = System.IO.Path.Combine(srcInstallPath, "servers.dat");
                if (!_fileSystemService.FileExists(serversFile)) return;

                var targetServersPath = System.IO.Path.Combine(targetInstallPath, "servers.dat");
                // Shares the 99 progress value with the options step, so only the status text
                // changes.
                SetProgressStatus("Copying server list...", "Copying server list...", 99);
                await _fileSystemService.CopyFileAsync(serversFile, targetServersPath);
            }
            catch (Exception ex) when (!global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
            {
                // Last step, so swallowing here lets CopyUserFilesAsync finish normally; disk-full
                // errors still pass through to it.
                _logger.Error(ex, $"Failed to clone server list from {srcInstallPath} to {targetInstallPath}");
                // Don't throw in this instance
            }
        }
    }
}
