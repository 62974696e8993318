/*
 * Installs UE4SS into a Palworld instance when an installed project belongs to the category that
 * needs it. InstallPrerequisites resolves the instance by GUID and the project by ID, and logs and
 * returns if either is missing or the category does not match. The install runs as one queued job.
 * If the UE4SS files and Mods/mods.txt are already present, the job stops. Otherwise it downloads
 * a release archive to a temp file, extracts it to a temp folder, copies that folder over the
 * binaries folder, and deletes both temporaries. Exceptions that reach the catch are logged and
 * rethrown.
 */
using Dratavo.Common.Url;
using Dratavo.Compression.Zip;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Compression;
using Dratavo.Radium.DirectoryAndFileStructure;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Mods.ConflictResolution;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Mod = Dratavo.Domain.Mods.Mod;

namespace Dratavo.Games.Palworld
{
    public class PalworldProjectPrerequisitesService(ILogger logger, IGameInstanceRepository gameInstanceRepository, IFileSystemService fileSystemService,
        IInstalledModRepository installedModRepository, IUe4ssSerialExecutionQueue ue4ssSerialExecutionQueue, IInstallTaskFactory installTaskFactory) : IConcreteProjectPrerequisitesService
    {
        private readonly ILogger _logger = logger;
        private readonly IGameInstanceRepository _gameInstanceRepository = gameInstanceRepository;
        private readonly IInstallTaskFactory _installTaskFactory = installTaskFactory;
        private readonly IFileSystemService _fileSystemService = fileSystemService;
        private readonly IInstalledModRepository _installedModRepository = installedModRepository;
        private readonly IUe4ssSerialExecutionQueue _ue4ssSerialExecutionQueue = ue4ssSerialExecutionQueue;
        public GameId GameId { get; set; } = GameId.Palworld;
        public IEnumerable<int> GamePrerequisites { get; set; } = [];

        public async Task InstallPrerequisites(string guid, int projectId)
        {
            _logger.Info("Installing prerequisites for Palworld");

            try
            {
                //installed instance
                var instance = _gameInstanceRepository.Get(guid);

                if (instance == null)
                {
                    _logger.Info($"Game instance {guid} could not be found");
                    return;
                }

                //installed project
                var project = _installedModRepository.GetAddonById(projectId);

                if (project == null)
                {
                    _logger.Info($"Project {projectId} could not be found");
                    return;
                }

                // The category check uses the same ID that PalworldPostProjectActionsService
                // requires, so the UE4SS install and the mods.txt edits apply to the same
                // projects.
                if (!ProjectNeedsPrerequisites(project.ParentAddon))
                {
                    _logger.Info($"Project '{project.Name}', ID: '{projectId}' doesn't require any prerequisites");
                    return;
                }

                // The presence check sits inside the job, so it sees whatever files earlier jobs
                // on this queue have already copied.
                await _ue4ssSerialExecutionQueue.Enqueue(async () =>
                {
                    var ue4ssPath = Path.Combine(instance.InstallPath, PalworldConstants.kUe4ssPath);

                    // Returns only when every UE4SS file and mods.txt exist; if any one is
                    // missing, the whole archive is downloaded and copied again.
                    if (IsInstalled(ue4ssPath))
                    {
                        return;
                    }

                    var builder = new UriBuilder("https://github.com/UE4SS-RE/RE-UE4SS/releases/download/v2.5.2/UE4SS_Xinput_v2.5.2.zip");
                    var querystring = new UrlEncodingParser(builder.Query);
                    builder.Query = querystring.ToString();
                    // The downloaded archive goes to a fresh temp file, which is deleted at the
                    // end only when every earlier step succeeds.
                    var zippedFilename = Utility.GetNextTempfile(".zip");
                    var task = _installTaskFactory.CreateDownloaderInstallTask(null, builder.Uri, zippedFilename);

                    await task.RunAsync();

                    // A unique folder under the temp path receives the extracted archive, so it
                    // does not collide with other extractions.
                    var unzippedFolder = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
                    ZipUtils.ExtractZipWithExecutables(new FileInfo(zippedFilename), new DirectoryInfo(unzippedFolder));

                    // Copies the extracted tree into the binaries folder, the same folder
                    // IsInstalled inspects on the next request.
                    var folderCopyTask = FolderCopyInstallTask.Create(null, new DirectoryInfo(unzippedFolder), new DirectoryInfo(ue4ssPath));

                    await folderCopyTask.RunAsync();

                    File.Delete(zippedFilename);
                    // Recursive delete removes the whole extracted tree.
                    Directory.Delete(unzippedFolder, true);
                });

            }
            catch (Exception e)
            {
                _logger.Error(e, $"An error has occurred while installing game {GameId} prerequisites. Error: {e.Message}");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        private bool ProjectNeedsPrerequisites(Mod project)
        {
            // A null project, section or category ID counts as needing no prerequisites.
            if (project?.CategorySection?.GameCategoryId == null)
            {
                return false;
            }

            return project.CategorySection.GameCategoryId == 6839;
        }

        private bool IsInstalled(string installPath)
        {
            // Starts true and becomes false on any missing file. The loop never stops early, so
            // every file is checked; for example, one missing ini file alone gives false.
            var result = true;

            foreach (var prerequisiteFile in PalworldConstants.Ue4ssFileNames)
            {
                var filePath = Path.Combine(installPath, prerequisiteFile);

                if (!_fileSystemService.FileExists(filePath))
                {
                    result = false;
                }
            }

            // Resolves to Mods\mods.txt under the binaries folder, the same folder as
            // kPalworldScriptsFolderRelativePath relative to the game install.
            var modsTxt = Path.Combine(installPath, "Mods", "mods.txt");

            if (!_fileSystemService.FileExists(modsTxt))
            {
                result = false;
            }

            return result;
        }

    }
}
