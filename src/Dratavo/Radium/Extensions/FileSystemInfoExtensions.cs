/*
 * Treats any entry whose attributes lack the Directory flag as a file.
 */
using System.IO;

namespace Dratavo.Radium.Extensions
{
    public static class FileSystemInfoExtensions
    {
        public static bool IsFile(this FileSystemInfo fsi) {
            return (fsi.Attributes & FileAttributes.Directory) != FileAttributes.Directory;
        }
    }
}
