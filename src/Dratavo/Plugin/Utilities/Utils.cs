using System;
using Dratavo.Logging;
using System.IO;
using System.Reflection;

namespace Dratavo.Plugin.Utilities
{
    internal static class Utils
    {
        #region Application Version and Updates

        /// <summary>
        /// Reads the version of the assembly that contains this code, not of the host application.
        /// On any failure it returns 0.0.
        /// </summary>
        public static Version GetApplicationVersion()
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                if (asm == null)
                    return new Version();
                return asm.GetName().Version!;
            }
            catch (Exception ex)
            {
                // Logging may not be initialized yet, so a failure to log the warning is ignored
                // rather than allowed to escape.
                try
                {
                    Logger.Warn(ex, "Failed to get ApplicationVersion");
                }
                catch
                {
                    // NOOP
                }
            }

            return new Version();
        }

        #endregion

        #region Extensions For Methods

        /// <summary>Check to see if a path exists and create it if not.</summary>
        /// <param name="directory">The DirectoryInfo to operate on.</param>
        /// <returns><c>true</c> if the folder already existed, <c>false</c> if it was required to create it.</returns>
        public static bool EnsureExists(this DirectoryInfo directory)
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            // The return value says whether the folder already existed, not whether the call
            // succeeded. A failed Create throws.
            var existsBefore = directory.Exists;
            if (!existsBefore)
                directory.Create();
            return existsBefore;
        }

        #endregion
    }
}
