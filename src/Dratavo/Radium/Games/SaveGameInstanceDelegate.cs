/*
 * Declares a callback with no parameters and no return value for saving a game instance.
 */
namespace Dratavo.Radium.Games
{
    public delegate void SaveGameInstanceDelegate();
}
