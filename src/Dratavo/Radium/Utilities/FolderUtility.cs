using Dratavo.Common.IO;
using Dratavo.Extensions;
using Dratavo.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.Utilities
{
    public static class FolderUtility
    {
        private const string numberPattern = " ({0})";

        /// <summary>
        /// Returns path unchanged when it is free. Otherwise it returns "path (n)" for the lowest
        /// free n found. Returns null on error.
        /// </summary>
        public static string NextAvailableFolderName(string path)
        {
            //remove trailing slash
            path = path.TrimEnd(Path.DirectorySeparatorChar);

            if (!Directory.Exists(path))
            {
                return path;
            }

            //fix for 1000359015957502 - fix {blah,blah} criteria, I need to replace the "{" pattern with "
            //{{" and "}" with "}}" double item prone to escape sequences

            path = path.Replace("{", "{{").Replace("}", "}}");

            return GetNextFolderName(path + numberPattern);
        }

        private static string GetNextFolderName(string pattern)
        {
            try
            {
                string tmp = string.Format(pattern, 1);

                if (tmp == pattern)
                {
                    throw new ArgumentException("The pattern must include an index place-holder", "pattern");
                }

                if (!Directory.Exists(tmp))
                {
                    return tmp; // short-circuit if no matches
                }

                // The search keeps min as a known-existing index and max as one not yet known to
                // be free. It doubles max to get past the taken range, then bisects. For example,
                // if 1 to 5 exist, max goes 2, 4, 8, bisection narrows to min 5 and max 6, and it
                // returns " (6)".
                int min = 1, max = 2;                              // min is inclusive, max is exclusive/untested

                // This assumes the taken numbers are contiguous from 1. If there is a gap, it can
                // return a free number above the gap instead of the lowest one.
                while (Directory.Exists(string.Format(pattern, max)))
                {
                    min = max;                                    // we already know min exists
                    max *= 2;
                }

                while (max != min + 1)
                {
                    int pivot = (max + min) / 2;
                    if (Directory.Exists(string.Format(pattern, pivot)))
                    {
                        min = pivot;
                    }
                    else
                    {
                        max = pivot;
                    }
                }

                return string.Format(pattern, max);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Could not get next available foldername");
                return null;
            }
        }

        public static bool AreAnyFilesLockedRecursive(DirectoryInfo rootDir)
        {
            try
            {
                // The path is patched for long-path support so deep mod trees past the legacy path
                // limit can still be enumerated.
                DirectoryInfo patchedDir = rootDir.PatchForLongPathSupport();
                if (!patchedDir.Exists)
                {
                    return false;
                }

                // FirstOrDefault stops at the first locked file, so the full tree is only scanned
                // when nothing is locked.
                FileInfo fileLocked = patchedDir.EnumerateFiles("*.*", SearchOption.AllDirectories)
                                                .FirstOrDefault(f => f.IsFileLocked());

                if (fileLocked != null)
                {
                    Logger.Warn("Files are locked, blocking delete: " + fileLocked.FullName);
                }

                return fileLocked != null;
            }
            catch (Exception ex)
            {
                // Note: We are claiming an error implies locked files to be safe. 
                // In the worst case, the directory is deleted asynchronously.
                Logger.Warn(ex, "Error checking if files are locked.");
                return true;
            }
        }

        /// <summary>
        /// Waits until all files are unlocked, or fails after the timeout.
        /// </summary>
        /// <param name="rootDir">
        /// The root directory to check for locked files.
        /// All descendent directories will be checked, as well.
        /// </param>
        /// <param name="timeout">The maximum amount of time to search for a locked file.</param>
        /// <param name="pollInterval">Optional: the interval to check for locked files.</param>
        /// <param name="isLockedCheck">Optional: An alternative function for testing whether a file is locked.</param>
        /// <returns>False when the timeout period expired while still waiting for a file to unlock.</returns>
        public static async Task<bool> WaitUntilUnlockedRecursiveAsync(DirectoryInfo rootDir,
           TimeSpan timeout, TimeSpan? pollInterval = null, Func<DirectoryInfo, bool> isLockedCheck = null)
        {
            // A custom check lets callers swap the lock test, for example in tests.
            Func<DirectoryInfo, bool> isLocked = isLockedCheck ?? AreAnyFilesLockedRecursive;
            TimeSpan interval = pollInterval ?? TimeSpan.FromMilliseconds(250);
            DateTime deadline = DateTime.UtcNow + timeout;
            while (isLocked(rootDir))
            {
                // The deadline is checked only after a locked result, so a tree that is unlocked
                // on the first check returns true even with a zero timeout.
                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }

                await Task.Delay(interval);
            }

            return true;
        }

        public static void RemoveReadonlyAttribute(DirectoryInfo rootDir)
        {
            PathEx.RemoveDirReadonlyAttribute(rootDir);
        }
    }
}
