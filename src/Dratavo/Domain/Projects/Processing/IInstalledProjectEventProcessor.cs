/*
 * Handles two changes for an installed project: a new latest file and new project metadata.
 */
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Projects.Processing
{
    public interface IInstalledProjectEventProcessor
    {
        void LatestFileChanged(InstalledProject installedProject, ProjectFile projectFile);

        void ProjectMetadataChanged(InstalledProject installedProject, Project project);
    }
}
