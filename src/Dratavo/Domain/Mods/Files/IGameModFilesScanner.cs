/*
 * Per-game scanner that reports whether it handles a category section and scans a game instance's
 * mod files for that section.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;

namespace Dratavo.Domain.Mods.Files
{
    public interface IGameModFilesScanner : IGameSpecific
    {
        bool SupportsCategoryClass(CategorySection categorySection);
        void ScanForModFiles(IDomainGameInstance gameInstance, CategorySection categorySection);
    }
}
