/*
 * Adds a release-type threshold check and a null-tolerant debug label to addon files.
 */
using Dratavo.AddonService.DataModels.Client;

namespace Dratavo.Extensions {
    public static class AddonFileExtension {

        public static bool IsAcceptable(this AddonFile file, ProjectFileReleaseType releaseType) {
            return file.ReleaseType.SortIndex() >= releaseType.SortIndex();
        }

        public static string GetDebugInfo(this AddonFile file) {
            // Casting to object bypasses any overloaded == in the null check.
            return (object)file != null ? $"'{file.FileNameOnDisk} ({file.Id})'" : string.Empty;
        }
    }
}
