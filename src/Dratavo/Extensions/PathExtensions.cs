/*
 * Converts, normalizes and checks file-system path strings. TrimAndNormalizePath strips the
 * long-path prefix and trailing separators, then turns separators into forward slashes through
 * ToPlatformSeparators. IsContainedRelativePath rejects rooted, drive-qualified and dot-segment
 * paths. IsSubPathOf compares full paths from Path.GetFullPath after WithEnding, from the string
 * helpers, appends a trailing backslash. PatchForLongPathSupport returns the path as given, so
 * CreateDirectoryInfo wraps it unaltered.
 */
using System;
using System.IO;

namespace Dratavo.Extensions
{
    public static class PathExtensions
    {
        private const string kLongPathPatchPrefix = @"\\?\";
        private const string kNetworkPrefix = @"\\";

        public static string PatchForLongPathSupport(this string path)
        {
            return path;
        }

        public static DirectoryInfo PatchForLongPathSupport(this DirectoryInfo directoryInfo)
        {
            return CreateDirectoryInfo(directoryInfo.FullName);
        }

        public static DirectoryInfo CreateDirectoryInfo(this string path)
        {
            return new DirectoryInfo(path.PatchForLongPathSupport());
        }

        public static string ToForwardSlashSeparators(this string path)
        {
            if (path == null)
            {
                return path;
            }

            return path.Replace(@"\", @"/");
        }

        public static string ToBackSlashSeparators(this string path)
        {
            if (path == null)
            {
                return path;
            }

            return path.Replace(@"/", @"\");
        }

        public static bool IsContainedRelativePath(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // A leading slash or any colon rejects the path. Segments are then split on both
            // separator kinds, so a/../b fails on the .. segment while a//b passes with an empty
            // segment.
            if (path[0] == '/'
                || path[0] == '\\'
                || path.IndexOf(':') >= 0)
            {
                return false;
            }

            foreach (string pathSegment in path.Split('/', '\\'))
            {
                if (pathSegment == "." || pathSegment == "..")
                {
                    return false;
                }
            }

            return true;
        }

        public static string ToPlatformSeparators(this string path)
        {
            return path.ToForwardSlashSeparators();
        }

        public static string TrimAndNormalizePath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            if (path.StartsWith(kLongPathPatchPrefix))
            {
                path = path.Remove(0, kLongPathPatchPrefix.Length);
            }

            // Only Path.DirectorySeparatorChar is trimmed, and TrimEnd removes every repeat, so
            // dir\\ becomes dir where that char is a backslash.
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path = path.TrimEnd(Path.DirectorySeparatorChar);
            }

            return path.ToPlatformSeparators();
        }

        public static bool IsSubPathOf(this string path, string baseDirPath, bool includingSamePath = false)
        {
            // The added trailing backslash makes the prefix check match whole segments: C:\foo\ is
            // not a prefix of C:\foobar\, so that pair returns false; relative inputs resolve
            // against the current directory.
            string normalizedPath = Path.GetFullPath((path.Replace('/', '\\').WithEnding("\\")));
            string normalizedBaseDirPath = Path.GetFullPath(baseDirPath.Replace('/', '\\').WithEnding("\\"));

            if (!includingSamePath && normalizedPath.Equals(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
