/*
 * Subnautica 2 game specifications: empty files are not fingerprinted, and the default content
 * folder is named Subnautica2.
 */
namespace Dratavo.Games.Subnautica2.Specifications
{
    using Dratavo.Games.Core.Specifications;

    internal class GameSpecifications : DefaultGameSpecifications
    {
        public override bool ShouldFingerprintEmptyFiles { get; } = false;
        public override string DefaultContentFolderName => "Subnautica2";
    }
}
