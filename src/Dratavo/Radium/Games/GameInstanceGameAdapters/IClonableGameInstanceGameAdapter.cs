/*
 * Prototype-style adapter keyed by game id: CreatePrototype yields a new prototype, and Clone
 * binds an adapter to one game instance and a default adapter.
 */
namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    public interface IClonableGameInstanceGameAdapter
    {
        int GameId { get; }
        IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter);
        IClonableGameInstanceGameAdapter CreatePrototype();
    }
}
