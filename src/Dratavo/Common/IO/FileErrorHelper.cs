using System;
using System.IO;

namespace Dratavo.Common.IO
{
    /// <summary>
    /// Helpers for classifying File/Directory exceptions.
    ///
    /// .NET varies how it reports permission failures:
    /// - Windows: often UnauthorizedAccessException
    /// - Unix/macOS: may surface as IOException (EACCES / EPERM)
    /// </summary>
    public static class FileErrorHelper
    {
        // POSIX errno (Darwin/Linux): EPERM = 1, EACCES = 13
        private const int kPosixErrnoEPERM = 1;
        private const int kPosixErrnoEACCES = 13;

        /// <summary>
        /// Null returns false. Only one level of inner exception is inspected.
        /// </summary>
        public static bool IsPermissionRelated(Exception ex)
        {
            if (ex == null)
                return false;

            if (ex is UnauthorizedAccessException)
                return true;

            if (ex is System.Security.SecurityException)
                return true;

            if (ex is IOException ioEx)
            {
                if (ioEx.InnerException is UnauthorizedAccessException || ioEx.InnerException is System.Security.SecurityException)
                {
                    return true;
                }

                // Compares HResult with raw errno values. Windows failure HResults are negative,
                // so only an unwrapped errno can equal 1 or 13.
                if (ioEx.HResult == kPosixErrnoEPERM || ioEx.HResult == kPosixErrnoEACCES)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
