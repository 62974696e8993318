using System;

namespace Dratavo.Domain.Mods.Files
{
    /// <summary>
    /// Finds the location of an installed mod file within a game instance.
    /// </summary>
    public interface IModFilePathFinder
    {
        /// <summary>
        /// Finds the location of an installed mod file on disk.
        /// </summary>
        /// <param name="id">The id of the mod file.</param>
        string FindFilePath(int id, Guid gameInstanceId, int gameTypeID);
    }
}
