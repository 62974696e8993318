/*
 * Exposes the user's Documents folder path; DoNotVerify returns the path even when that folder
 * does not exist.
 */
using System;

namespace Dratavo.Platform.Adapter.Env
{
    public class UnixPath : PlatformPath
    {
        public static string UserDocuments { get; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
    }
}
