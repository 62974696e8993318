/*
 * Adjusts the default game specifications: delta diffs and browse-by-file are on, corruption is
 * checked as package files, and Tray sections check only .trayitem modules for modification.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Games.Core.Specifications;
using System;

namespace Dratavo.Games.Sims4.Specifications
{
    internal class GameSpecifications : DefaultGameSpecifications
    {
        public override bool SupportsDeltaDiffs => true;
        public override CorruptionCheckMethod CorruptionCheckMethod => CorruptionCheckMethod.PackageFile;
        public override bool SupportsBrowseByFile => true;

        public override bool ShouldCheckModuleForModification(CategorySection section, ModFileModule module)
        {
            // A null section, a null path, or a path that does not end in "Tray" means every
            // module is checked; in Tray, "a.TrayItem" also matches because case is ignored.
            if (section?.Path?.EndsWith("Tray") != true)
            {
                return true;
            }
            return string.Equals(System.IO.Path.GetExtension(module.Foldername), ".trayitem", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
