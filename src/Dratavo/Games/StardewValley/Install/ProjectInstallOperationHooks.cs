/*
 * After an install, copies each module's config.json from its folder under the backup path into
 * the matching folder under the install path. OnInstalled walks the context's modules and builds a
 * source and target path for each one by joining a root with the module's folder name. It passes
 * each pair to a private helper, which skips modules that have no config file and logs copy
 * failures instead of rethrowing them. Uninstalling needs no work here.
 */
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Projects;
using Dratavo.Logging;

namespace Dratavo.Games.StardewValley.Install
{
    internal class ProjectInstallOperationHooks : IConcreteProjectInstallOperationHooks
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;

        public GameId GameId => GameId.StardewValley;

        public ProjectInstallOperationHooks(ILogger logger, IFileSystemService fileSystemService)
        {
            _logger = logger;
            _fileSystemService = fileSystemService;
        }

        public Task OnInstalled(InstallOperationContext installOperationContext)
        {
            foreach (var module in installOperationContext.Modules)
            {
                var sourcePath = Path.Combine(installOperationContext.BackupPath, module.Foldername);
                var targetPath = Path.Combine(installOperationContext.InstallPath, module.Foldername);

                PreserveProjectSettingsFile(sourcePath, targetPath);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// No cleanup runs on uninstall, and the task is already complete when it is returned.
        /// </summary>
        public Task OnUninstalled(IModInstance instance)
        {
            return Task.CompletedTask;
        }

        // Without this fallback, mods lose their config files on update
        private void PreserveProjectSettingsFile(string source, string target)
        {
            //The file we want to preserve
            var projectSettingsFileName = "config.json";
            var configFileSourcePath = Path.Combine(source, projectSettingsFileName);
            try
            {
                // If the backup has no config.json for this module, nothing is copied and nothing
                // is logged.
                if(!_fileSystemService.FileExists(configFileSourcePath))
                {
                    return;
                }
                //Copy our settings back in
                _fileSystemService.CopyFileToFolder(configFileSourcePath, target, true);
            }
            catch(System.Exception e)
            {
                // Any exception from the existence check or the copy is only logged, so one
                // failing module does not stop OnInstalled from handling the remaining modules.
                _logger.Error($"Failed to copy StardewValley settings file {projectSettingsFileName} from: {source} to:{target} error: {e.Message}");
            }
        }
    }
}
