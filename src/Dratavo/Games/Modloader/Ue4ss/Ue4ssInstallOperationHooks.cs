/*
 * Hooks into project install and uninstall for UE4SS mod categories and keeps mods.txt in step.
 * After an install, each module folder that exists under the install path is enabled through
 * IUE4SSManagementService.EnableMod. After an uninstall, each module's line is removed from the
 * mod folder's mods.txt directly with file reads and writes, not through the queue. Both hooks do
 * nothing for categories outside the configured id list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;

namespace Dratavo.Games.Modloader.Ue4ss;

public class Ue4ssInstallOperationHooks : IConcreteProjectInstallOperationHooks
{
    public GameId GameId { get; }

    private readonly ILogger _logger;
    private readonly IUE4SSManagementService _uE4SSManagementService;
    /// <summary>
    /// Category ids whose installs and uninstalls touch mods.txt. Each hook checks the category
    /// against this list first.
    /// </summary>
    private readonly IReadOnlyCollection<int> _ue4ssCategoryClassIds;

    public Ue4ssInstallOperationHooks(ILogger logger, IUE4SSManagementService uE4SSManagementService, GameId gameId, 
        int ue4ssCategoryClassId)
    {
        _logger                = logger;
        _uE4SSManagementService = uE4SSManagementService;
        GameId                 = gameId;
        _ue4ssCategoryClassIds = new[] { ue4ssCategoryClassId };
    }

    /// <summary>
    /// Enables in mods.txt the modules of the categories the options list for mods.txt entries.
    /// </summary>
    public Ue4ssInstallOperationHooks(ILogger logger, IUE4SSManagementService uE4SSManagementService, Ue4ssGameOptions options)
        : this(logger, uE4SSManagementService, options.GameId, 0)
    {
        // The 0 passed to the other constructor is replaced here by the options' list.
        _ue4ssCategoryClassIds = options.ModsTxtEntryCategoryClassIds;
    }

    public async Task OnInstalled(InstallOperationContext installOperationContext)
    {
        if (!SupportsPostActions(installOperationContext.GameCategoryId))
        {
            return;
        }
        
        var modsPath = installOperationContext.InstallPath;
        //Loop all modules
        foreach (ModFileModule module in installOperationContext.Modules)
        {
            // Modules whose folder is absent under the install path get no mods.txt entry.
            string modulePath = Path.Combine(modsPath, module.Foldername);//check if the folder exists before trying it
            if (!Directory.Exists(modulePath))
            {
                continue;
            }
           // Extra operation to add mod to mods.txt
        await _uE4SSManagementService.EnableMod(modsPath, module.Foldername);
        }
    }

    /// <summary>
    /// Uses the instance's ModFolderDir as the folder holding mods.txt.
    /// </summary>
    public Task OnUninstalled(IModInstance instance)
    {
        if (!SupportsPostActions(instance.CategoryClassID))
        {
            return Task.CompletedTask;
        }

        //delete the line in mods.txt
        var    modsPath    = instance.ModFolderDir.FullName;
        string modsTxtPath = Path.Combine(modsPath, "mods.txt");
        foreach (ModFileModule module in instance.InstalledFile.Modules)
        {
            RemoveModEntry(modsTxtPath, module.Foldername);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Drops every line whose text before the first colon, trimmed, equals modName. Lines with no
    /// colon are kept. For example, "A : 1\r\nB : 1" with modName "A" becomes "B : 1". If nothing
    /// matches, the original content is returned untouched. Otherwise blank lines are also dropped
    /// and the rest is joined with Environment.NewLine.
    /// </summary>
    public static string RemoveEntry(string content, string modName)
    {
        // If the content is null or empty, return as-is
        if (string.IsNullOrEmpty(content))
            return content ?? string.Empty;

        // Split the content by new lines, ignoring empty entries
        string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        var filteredLines = lines.Where(line =>
        {
            var parts = line.Split(new[] { ':' }, 2);
            return parts.Length < 2 || parts[0].Trim() != modName;
        }).ToList();

        if (filteredLines.Count == lines.Length)
        {
            return content;
        }
        return string.Join(Environment.NewLine, filteredLines);
    }

    /// <summary>
    /// A missing file is silently skipped. Read and write errors are logged and rethrown, which
    /// ends OnUninstalled at that module.
    /// </summary>
    void RemoveModEntry(string filePath, string modFolderName)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            string content = File.ReadAllText(filePath);
            string result = RemoveEntry(content, modFolderName);
            File.WriteAllText(filePath, result);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, $"Error removing mod entry '{modFolderName}' from mods.txt");
            throw;
        }

    }

    bool SupportsPostActions(int gameCategoryId)
    {
        return _ue4ssCategoryClassIds.Contains(gameCategoryId);
    }
}
