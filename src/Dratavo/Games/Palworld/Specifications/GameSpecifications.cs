/*
 * Palworld specifications over the defaults: empty files are not fingerprinted, and the default
 * content folder is named Palworld.
 */
using Dratavo.Domain.Games.Specifications;
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.Palworld.Specifications
{
    internal class GameSpecifications : DefaultGameSpecifications
    {
        public override bool ShouldFingerprintEmptyFiles => false;
        public override string DefaultContentFolderName => "Palworld";
    }
}
