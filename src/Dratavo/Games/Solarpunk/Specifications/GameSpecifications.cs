/*
 * Sets Solarpunk defaults: empty files are not fingerprinted, and the default content folder is
 * named Solarpunk.
 */
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.Solarpunk.Specifications
{
    internal class GameSpecifications : DefaultGameSpecifications
    {
        public override bool ShouldFingerprintEmptyFiles => false;

        public override string DefaultContentFolderName => "Solarpunk";
    }

}
