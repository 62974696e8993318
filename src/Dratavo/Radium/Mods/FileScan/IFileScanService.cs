using Dratavo.Domain.Games;

namespace Dratavo.Radium.Mods.FileScan
{
    /// <summary>
    /// Finds mod files on disk for a game instance.
    /// </summary>
    public interface IFileScanService
    {
        /// <summary>
        /// Scans a single file.
        /// </summary>
        /// <param name="gameInstance"></param>
        /// <param name="pSection"></param>
        /// <param name="pFile"></param>
        void ScanSingleFile(IGameInstance gameInstance, CategorySection pSection, string pFile);

        /// <summary>
        /// Scans entire game folder.
        /// </summary>
        /// <param name="gameInstance"></param>
        void ScanMods(IGameInstance gameInstance);
    }
}
