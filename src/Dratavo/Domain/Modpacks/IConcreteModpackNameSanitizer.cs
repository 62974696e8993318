using Dratavo.Domain.Games;

namespace Dratavo.Domain.Modpacks
{
    /// <summary>
    /// Sanitize the modpack name specific to the game.
    /// </summary>
    public interface IConcreteModpackNameSanitizer
    {
        /// <summary>
        /// The game this sanitizer handles, used to pick the right sanitizer per game.
        /// </summary>
        GameId GameId { get; }

        /// <summary>
        /// Returns the name cleaned by the rules of this one game.
        /// </summary>
        string Sanitize(string name);
    }
}
