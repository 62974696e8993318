/*
 * Overrides only the default content folder name in this game's specifications.
 */
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.StardewValley.Specifications
{
    internal class GameSpecifications : DefaultGameSpecifications
    {
        public override string DefaultContentFolderName => "stardew-valley";
    }
}
