/*
 * After a Windrose install or uninstall, keeps the UE4SS mod list in step with the project's
 * modules, but only for one game category. On install, each module whose folder exists under the
 * install path is enabled through the UE4SS management service. On uninstall, each module's entry
 * is dropped from mods.txt in the instance's mod folder. Both paths return early when the category
 * does not match.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Logging;
using Dratavo.Games.Modloader.Ue4ss;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Games.Windrose.Install
{
    internal class ProjectInstallOperationHooks : IConcreteProjectInstallOperationHooks
    {
        private readonly ILogger _logger;
        private readonly IUE4SSManagementService _uE4SSManagementService;
        public GameId GameId => GameId.Windrose;

        public ProjectInstallOperationHooks(ILogger logger, IUE4SSManagementService uE4SSManagementService)
        {
            _logger = logger;
            _uE4SSManagementService = uE4SSManagementService;
        }

        /// <summary>
        /// Modules are awaited in sequence, so each enable call finishes before the next module is
        /// checked.
        /// </summary>
        public async Task OnInstalled(InstallOperationContext installOperationContext)
        {
            if (!SupportsPostActions(installOperationContext.GameCategoryId)) return;

            var modsPath = installOperationContext.InstallPath;
            foreach (var module in installOperationContext.Modules)
            {
                var modulePath = Path.Combine(modsPath, module.Foldername);
                // A module with no folder on disk is skipped rather than enabled.
                if (!Directory.Exists(modulePath)) continue;

                await _uE4SSManagementService.EnableMod(modsPath, module.Foldername);
            }
        }

        public Task OnUninstalled(IModInstance instance)
        {
            var categoryId = instance.CategoryClassID;
            if (!SupportsPostActions(categoryId)) return Task.CompletedTask;

            // Runs synchronously; mods.txt is read and rewritten once per module.
            var modsFolder = instance.ModFolderDir.FullName;
            var modsFilePath = Path.Combine(modsFolder, "mods.txt");
            
            foreach (var module in instance.InstalledFile.Modules)
            {
                RemoveModEntry(modsFilePath, module.Foldername);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps lines without a colon and lines whose trimmed text before the first colon differs.
        /// For example, "MyMod : 1" is dropped for MyMod, but "MyModX : 1" stays. A missing file is
        /// left alone, and any failure is rethrown carrying only the original message.
        /// </summary>
        private void RemoveModEntry(string filePath, string modFolderName)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                var lines = File.ReadAllLines(filePath);
                lines = Array.FindAll(lines, line =>
                {
                    var parts = line.Split(new[] { ':' }, 2);
                    return parts.Length < 2 || parts[0].Trim() != modFolderName;
                });
                File.WriteAllLines(filePath, lines);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error removing mod entry: {ex.Message}");
            }
        }

        /// <summary>
        /// Only this single category id gets post-install and post-uninstall actions.
        /// </summary>
        private bool SupportsPostActions(int gameCategoryId)
        {
            return gameCategoryId == 10765;
        }
    }
}
