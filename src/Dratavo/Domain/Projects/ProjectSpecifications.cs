/*
 * Two read-only flags, fixed at construction, that say whether a project should be unzipped and
 * whether its target path is deleted before copying.
 */
namespace Dratavo.Domain.Projects
{
   public class ProjectSpecifications
   {
      public bool ShouldUnzip
      {
         get;
      }

      public bool ShouldDeleteTargetPathBeforeCopy
      {
         get;
      }

      public ProjectSpecifications(bool shouldUnzip, bool shouldDeleteTargetPathBeforeCopy)
      {
         ShouldUnzip = shouldUnzip;
         ShouldDeleteTargetPathBeforeCopy = shouldDeleteTargetPathBeforeCopy;
      }
   }
}
