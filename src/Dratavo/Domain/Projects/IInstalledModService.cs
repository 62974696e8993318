/*
 * Extracts a mod instance's tags, checks whether a project install is valid, and deletes a
 * project's files from a modpack instance.
 */
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects.Files;
using System.Collections.Generic;

namespace Dratavo.Domain.Projects
{
    public interface IInstalledModService
    {
        IEnumerable<ModTags> ExtractModTags(IModInstance modInstance);

        bool IsProjectInstallValid(ProjectInstance instance);

        void DeleteProjectFiles(ModpackInstance modpackInstance, ProjectInstance instance);
    }
}
