/*
 * Factory signature that builds a game instance from a game type id, name and install path.
 */
namespace Dratavo.Radium.Games
{
    public delegate IGameInstance CreateGameInstanceDelegate(int gameTypeID, string name, string installPath);
}
