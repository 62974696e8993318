using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Instance;

namespace Dratavo.Domain.Projects.Files
{
    /// <summary>
    /// Checks the local game instance's filesystem for any project files.
    /// </summary>
    public interface IGameModFilesScanner : IGameSpecific
    {
        /// <summary>
        /// True if this category section is supported for scanning.
        /// </summary>
        /// <param name="categorySection"></param>
        bool SupportsCategoryClass(CategorySection categorySection);

        /// <summary>
        /// Scan the game instance for any project files.
        /// </summary>
        /// <param name="gameInstance">The game instance to scan.</param>
        /// <param name="categorySection">The category corresponding to the class of project to scan for.</param>
        /// <remarks>This is a long running process and will fire off many events on the bus while it's running.</remarks>
        void ScanForModFiles(IDomainGameInstance gameInstance, CategorySection categorySection);
    }
}
