/*
 * Enables or disables an installed Stardew Valley mod by renaming its folders in the modpack's
 * mods directory. EnableOrDisable first finds the modpack and the project in the repository.
 * DisableProject then prefixes each module folder with ".disabled ", or EnableProject removes that
 * prefix, both through RenameFolder, and the new state is finally recorded on the project. Rename
 * failures are logged and rethrown as InstallTaskFailedException.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System;
using System.Linq;

namespace Dratavo.Games.StardewValley.Services {
    public class StardewValleyProjectEnabler : IProjectEnabler {
        private readonly ILogger _logger;
        private readonly IModpackInstanceRepository _modpackInstanceRepository;

        public GameId GameId => GameId.StardewValley;
        public StardewValleyProjectEnabler(ILogger logger, IModpackInstanceRepository modpackInstanceRepository) {
            _logger = logger;
            _modpackInstanceRepository = modpackInstanceRepository;
        }

        public void EnableOrDisable(string modpackId, int projectId, bool enable) {
            var modpack = _modpackInstanceRepository.GetModpack(modpackId);
            // These lookup failures are thrown before the try block, so they reach the caller as
            // plain exceptions rather than InstallTaskFailedException.
            if (modpack == null) {
                throw new Exception($"Modpack instance '{modpackId}' not found in database.");
            }
            var project = modpack.InstalledProjects.FirstOrDefault(mod => mod.ModID == projectId);
            if (project == null) {
                throw new Exception($"Project instance '{projectId}' not found in database.");
            }

            // Any exception from the renames, including a missing source folder or an existing
            // target, is wrapped with reason ProjectEnableDisableFailed and the original as inner
            // exception.
            try {
                if (enable) {
                    EnableProject(modpack, project);
                }else {
                    DisableProject(modpack, project);
                }
            }catch(Exception ex) {
                _logger.Error(ex, $"StardewValleyProjectEnabler: {ex.Message}");
                throw new InstallTaskFailedException(ex, InstallTaskErrorReason.ProjectEnableDisableFailed, $"Failed to enable or disable project '{project.ModID}' " +
                    $"for Stardew Valley modpack: '{modpackId}'.");
            }
        }

        /// <summary>
        /// Example: a module folder "ContentPatcher" is moved to ".disabled ContentPatcher" in the
        /// same mods directory; a project with several modules gets one rename per module.
        /// </summary>
        private void DisableProject(ModpackInstance modpackInstance, ProjectInstance project) {
            foreach(var modFileModule in project.InstalledFile.Modules) {
                var folderName = modFileModule.Foldername;
                var newFolderName = $".disabled {folderName}";

                var oldPath = new System.IO.DirectoryInfo(System.IO.Path.Combine(modpackInstance.ModsDirectory.FullName, folderName));
                var newPath = System.IO.Path.Combine(modpackInstance.ModsDirectory.FullName, newFolderName);

                RenameFolder(oldPath, newPath);
            }

            // The flag is set only after every module is renamed, so a failure part-way leaves
            // earlier folders renamed and the flag unchanged.
            project.SetIsProjectEnabled(false);
        }

        /// <summary>
        /// The inverse of DisableProject: ".disabled ContentPatcher" is moved back to
        /// "ContentPatcher".
        /// </summary>
        private void EnableProject(ModpackInstance modpackInstance, ProjectInstance project) {
            foreach (var modFileModule in project.InstalledFile.Modules) {
                var oldFolderName = $".disabled {modFileModule.Foldername}";
                var newFolderName = modFileModule.Foldername;

                var oldPath = new System.IO.DirectoryInfo(System.IO.Path.Combine(modpackInstance.ModsDirectory.FullName, oldFolderName));
                var newPath = System.IO.Path.Combine(modpackInstance.ModsDirectory.FullName, newFolderName);

                RenameFolder(oldPath, newPath);
            }

            project.SetIsProjectEnabled(true);
        }

        private void RenameFolder(System.IO.DirectoryInfo oldPath, string newPath) {
            if (!oldPath.Exists) {
                throw new Exception("Couldn't change path name, path doesn't exist: " + oldPath.FullName);
            }

            // DirectoryInfo.MoveTo throws IOException when newPath already exists, so a rename
            // fails if a folder with the target name is already there.
            oldPath.MoveTo(newPath);
        }

    }
}
