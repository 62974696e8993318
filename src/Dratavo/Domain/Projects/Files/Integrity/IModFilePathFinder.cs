/*
 * Finds a file path from an id, a game instance Guid and a game type.
 */
using System;

namespace Dratavo.Domain.Projects.Files.Integrity
{
    public interface IModFilePathFinder
    {
        String FindFilePath(int id, Guid gameInstanceId, int gameTypeID);
    }
}
