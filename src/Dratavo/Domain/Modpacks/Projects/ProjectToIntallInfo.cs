/*
 * Per-project install entry: project and file ids with locked and required flags.
 */
namespace Dratavo.Domain.Modpacks.Projects
{
    public class ProjectToIntallInfo
    {
        public int ProjectId { get; set; }
        public int FileId { get; set; }
        public bool IsLocked { get; set; }
        public bool Required { get; set; }
    }
}
