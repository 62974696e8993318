using Dratavo.Domain.Games;

namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Used to clean up user inputted modpack names so they are file system safe.
    /// </summary>
    public interface IModpackNameSanitizer
    {
        /// <summary>
        /// Sanitize the name so it's file system safe.
        /// </summary>
        /// <param name="name">The name to sanitize.</param>
        /// <returns>The sanitized name.</returns>
        string Sanitize(GameId gameId, string name);
    }
}
