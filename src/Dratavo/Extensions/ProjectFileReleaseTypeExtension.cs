/*
 * Maps release types to a stability rank used in comparisons: Release is 3, Beta 2 and Alpha 1,
 * and any other value is 0, which ranks below Alpha.
 */
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Extensions
{
    public static class ProjectFileReleaseTypeExtension
    {
        public static int SortIndex(this ProjectFileReleaseType fileType)
        {
            switch (fileType)
            {
                case ProjectFileReleaseType.Alpha:
                    return 1;
                case ProjectFileReleaseType.Beta:
                    return 2;
                case ProjectFileReleaseType.Release:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
