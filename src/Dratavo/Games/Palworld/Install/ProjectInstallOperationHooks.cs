/*
 * Runs extra steps after a project is installed or uninstalled, and only when the game category id
 * equals ModsCategoryId. On install, each module whose folder exists under the install path is
 * enabled through the UE4SS management service, one awaited call after another. On uninstall, each
 * module whose folder still exists under the instance's mod folder has its entries removed from
 * mods.txt in that folder. Any other category returns at once.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Logging;

namespace Dratavo.Games.Palworld.Install;

internal class ProjectInstallOperationHooks : IConcreteProjectInstallOperationHooks
{
    private const int ModsCategoryId = 6839;

    private readonly ILogger _logger;
    private readonly IUE4SSManagementService _uE4SSManagementService;

    public GameId GameId => GameId.Palworld;

    public ProjectInstallOperationHooks(ILogger logger, IUE4SSManagementService uE4SSManagementService)
    {
        _logger = logger;
        _uE4SSManagementService = uE4SSManagementService;
    }

    public async Task OnInstalled(InstallOperationContext installOperationContext)
    {
        if (!SupportsPostActions(installOperationContext.GameCategoryId))
        {
            return;
        }

        var modsPath = installOperationContext.InstallPath;
        var modsTxtFile = Path.Combine(modsPath, "mods.txt");
        

        foreach (var module in installOperationContext.Modules)
        {
            var modulePath = Path.Combine(modsPath, module.Foldername);
            // A module whose folder is missing is skipped, so nothing is enabled for it.
            if (!Directory.Exists(modulePath))
            { continue; }

            // Because each call is awaited in turn, an exception here stops the loop before later
            // modules are enabled.
            await _uE4SSManagementService.EnableMod(modsPath, module.Foldername);
            
        }
    }

    public Task OnUninstalled(IModInstance instance)
    {
        var gameCategoryId = instance.CategoryClassID;
        if (!SupportsPostActions(gameCategoryId))
        {
            return Task.CompletedTask;
        }

        var modsPath = instance.ModFolderDir.FullName;
        var modsTxtFile = Path.Combine(modsPath, "mods.txt");

        foreach (var module in instance.InstalledFile.Modules)
        {
            var modulePath = Path.Combine(modsPath, module.Foldername);
            // The module folder must still exist here, or its entry stays in mods.txt.
            if (!Directory.Exists(modulePath))
            { continue; }

            // Only the lines whose entry name before the colon is the folder name are removed.
            RemoveLinesContainingString(modsTxtFile, module.Foldername);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// For example, with stringToRemove "MyMod", the line "MyMod : 1" splits and trims to "MyMod"
    /// and is dropped, while "MyModX : 1" stays; a line without a colon is compared whole.
    /// </summary>
    private void RemoveLinesContainingString(string filePath, string stringToRemove)
    {
        try
        {
            // Read in all the lines of the file.
            string[] allLines = File.ReadAllLines(filePath);

            // Filter out the lines whose entry name is the string to remove.
            allLines = Array.FindAll(allLines, line => line.Split(':')[0].Trim() != stringToRemove);

            // Write the modified collection of lines back to the file.
            File.WriteAllLines(filePath, allLines);
        }
        catch (Exception ex)
        {
            // Any read or write failure, such as a missing mods.txt, is rethrown as a plain
            // Exception that carries only the inner message.
            throw new Exception("Error removing lines: " + ex.Message);
        }
    }

    private bool SupportsPostActions(int gameCategoryId)
    {
        return gameCategoryId == ModsCategoryId;
    }
}
