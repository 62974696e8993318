/*
 * Counts how many installed addons depend on a given addon. A dependency counts only if
 * IsAcceptable admits its relation type for the file that declares it.
 */
using System.Linq;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Extensions
{
    public static class AddonFileDependencyExtension
    {
        public static int GetRefCount(this ModFileDependency dependency, System.Collections.Generic.IEnumerable<AddonInstance> addons)
        {
            return addons.Count(p => p.InstalledFile.Dependencies != null && p.InstalledFile.Dependencies.Count(q => q.AddonId == dependency.AddonId && q.IsAcceptable(p.InstalledFile)) > 0);
        }

        /// <summary>
        /// Alternate files accept both optional and required dependencies. Other files accept only
        /// required ones, so an optional dependency from a normal file is ignored.
        /// </summary>
        public static bool IsAcceptable(this ModFileDependency dependency, ProjectFile dependencyParent)
        {
            if (dependencyParent.IsAlternate)
            {
                return dependency.Type == ProjectFileRelationType.OptionalDependency || dependency.Type == ProjectFileRelationType.RequiredDependency;
            }
            else
            {
                return dependency.Type == ProjectFileRelationType.RequiredDependency;
            }
        }
    }
}
