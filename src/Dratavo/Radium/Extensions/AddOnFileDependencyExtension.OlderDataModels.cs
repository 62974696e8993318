/*
 * Counts the add-on instances whose installed file lists a dependency on this dependency's add-on
 * id that is acceptable for that installed file. Instances whose installed file has no
 * dependencies are not counted.
 */
using Dratavo.Radium.Addons;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Extensions
{
    public static class AddOnFileDependencyExtension
    {
        public static int GetRefCount(this Dratavo.AddOns.AddOnFileDependency dependency, IEnumerable<AddonInstance> addons)
        {
            // Returns how many AddonInstance items have this dependency
            return addons.Count(p => p.InstalledFile.Dependencies != null && p.InstalledFile.Dependencies.Count(q => q.AddOnId == dependency.AddOnId && q.IsAcceptable(p.InstalledFile)) > 0);
        }
    }
}
