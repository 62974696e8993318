/*
 * Yields the folders on a drive that are to be scanned for games.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Domain.Games.Detection
{
    public interface IScanFoldersResolver
    {
        IEnumerable<DirectoryInfo> Resolve(DriveInfo driveInfo);
    }
}
