using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Domain.Games.Detection;

namespace Dratavo.Radium.Games.Detection
{
    /// <summary>
    /// The folders a game scan walks on a drive: the top-level folders of a ready drive, less the
    /// hidden and system ones; none when the drive can't be read.
    /// </summary>
    public class ScanFoldersResolver : IScanFoldersResolver
    {
        public IEnumerable<DirectoryInfo> Resolve(DriveInfo driveInfo)
        {
            try
            {
                if (driveInfo == null || !driveInfo.IsReady)
                {
                    return Enumerable.Empty<DirectoryInfo>();
                }

                return driveInfo.RootDirectory.GetDirectories()
                    .Where(folder => (folder.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                    .ToList();
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return Enumerable.Empty<DirectoryInfo>();
            }
        }
    }
}
