/*
 * Yields every known Steam game path as a plain string.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Games.Steam
{
    public interface ISteamGamePathRepository
    {
        IEnumerable<string> GetAll();
    }
}
