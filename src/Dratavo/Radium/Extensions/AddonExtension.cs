/*
 * DefaultFile returns the latest file whose Id equals DefaultFileId, or else the first latest
 * file, or null when there are none. PrimaryAuthorName returns the first author's name, or an
 * empty string.
 */
using System.Linq;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Radium.Extensions
{
    public static class AddonExtension
    {
        public static ProjectFile DefaultFile(this Project addon)
        {
            return addon.LatestFiles.FirstOrDefault(a => a.Id == addon.DefaultFileId) ?? addon.LatestFiles.FirstOrDefault();
        }
        public static string PrimaryAuthorName(this Project addon)
        {
            return addon.Authors.FirstOrDefault()?.Name ?? "";
        }
    }
}
