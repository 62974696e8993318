namespace Dratavo.Domain.Games.Instance
{
    /// <summary>
    /// Reads the version of an installed game from the game's own files.
    /// </summary>
    public interface IGameFileVersionExtractor
    {
        /// <summary>
        /// Throws when no game file in the install folder carries a version.
        /// </summary>
        string GetGameVersion(IDomainGameInstance gameInstance);
    }
}
