/*
 * Two read-only install flags fixed at construction: whether to unzip a project and whether to
 * delete the target path before copying.
 */
namespace Dratavo.Domain.Project
{
    public class ProjectSpecifications
    {
        public ProjectSpecifications(bool shouldUnzip, bool shouldDeleteTargetPathBeforeCopy)
        {
            ShouldUnzip = shouldUnzip;
            ShouldDeleteTargetPathBeforeCopy = shouldDeleteTargetPathBeforeCopy;
        }

        public bool ShouldUnzip { get; }

        public bool ShouldDeleteTargetPathBeforeCopy { get; }
    }
}
