/*
 * Looks up the clonable adapter configured for a numeric game id.
 */
using Dratavo.Radium.Games.GameInstanceGameAdapters;

namespace Dratavo.Radium.Games
{
    public interface IConfiguredGameInstanceAdapters
    {
        IClonableGameInstanceGameAdapter GetInstanceAdapter(int gameId);
    }
}
