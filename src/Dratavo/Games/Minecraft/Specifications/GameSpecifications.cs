/*
 * Minecraft game specifications: no fingerprints for empty files, content folder minecraft, and
 * section id 10 excluded from modified checks.
 */
using Dratavo.Domain.Games;
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.Minecraft.Specifications
{
    internal class GameSpecifications : DefaultGameSpecifications
    {
        public override bool ShouldFingerprintEmptyFiles => false;

        public override string DefaultContentFolderName => "minecraft";

        public override int[] ExcludedModifiedCheckSectionIds => new int[] { 10 };
    }
}
