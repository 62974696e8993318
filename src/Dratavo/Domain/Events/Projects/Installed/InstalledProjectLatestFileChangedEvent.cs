/*
 * Immutable MediatR notification pairing an InstalledProject with a ProjectFile given as its
 * latest file; both references are stored as passed, without null checks.
 */
namespace Dratavo.Domain.Events.Projects.Installed
{
    using MediatR;
    using Dratavo.Domain.Projects;
    using Dratavo.Domain.Projects.Files;

    public class InstalledProjectLatestFileChangedEvent : IEvent, INotification {
        public InstalledProjectLatestFileChangedEvent(InstalledProject installedProject, ProjectFile latestFile) {
            InstalledProject = installedProject;
            LatestFile = latestFile;
        }

        public InstalledProject InstalledProject { get; }
        public ProjectFile LatestFile { get; }
    }
}
