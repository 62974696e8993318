namespace Dratavo.Domain.Games
{
    /// <summary>
    /// Base for per-game parts, which factories and services select by GameId.
    /// </summary>
    public interface IGameSpecific
    {
        /// <summary>
        /// Idea is that each concrete implementation of IGameSpecific (or interfaces that inherit from it)
        /// will identify the game it supports. That's why they need to have this property.
        /// </summary>
        GameId GameId { get; }
    }
}
