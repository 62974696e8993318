/*
 * Abstract base for an installed project, exposing its ids and latest file id and letting code in
 * the same assembly attach a Project.
 */
namespace Dratavo.Domain.Projects
{
    using Dratavo.Domain.Games;

    public abstract class InstalledProject
    {
        public abstract string Id { get; protected set; }

        public abstract int ProjectId { get; protected set; }

        public abstract int? LatestFileId { get; internal set; }

        internal abstract void SetProject(Project project);
    }
}
