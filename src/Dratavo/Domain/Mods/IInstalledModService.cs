/*
 * Operations on installed mods: extracting tags from an instance, checking that a project install
 * is valid, and deleting a project's files from a modpack instance.
 */
using System.Collections.Generic;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Mods.Files;
using Dratavo.TechService.Mods.Files.Integrity;

namespace Dratavo.Domain.Mods
{
    public interface IInstalledModService
    {
        IEnumerable<ModTags> ExtractModTags(IModInstance modInstance);
        bool IsProjectInstallValid(ProjectInstance instance);
        void DeleteProjectFiles(ModpackInstance modpackInstance, ProjectInstance instance);
    }
}
