/*
 * Resolves the local source path of a mod file from the manifest's file ids, the requested file id
 * and the project file.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Radium.Minecraft
{
    public interface IInstallModpackService
    {
        string ResolveLocalModSourcePath(
            string localSourcePath,
            IEnumerable<int> manifestFileIdList,
            int fileId,
            ProjectFile addonFile);
    }
}
