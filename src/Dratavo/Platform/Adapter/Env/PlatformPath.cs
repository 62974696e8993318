/*
 * Holds the folder names and user profile path that derived platform path classes build on.
 */
using System;

namespace Dratavo.Platform.Adapter.Env
{
    /// <summary>
    /// The folders every platform's paths start from.
    /// </summary>
    public abstract class PlatformPath
    {
        protected const string kUsersDirectory = "Users";
        protected const string kSharedDirectory = "Shared";
        protected const string kDocumentsDirectory = "Documents";

        /// <summary>
        /// Read once, at type load. GetFolderPath gives an empty string when the system has no such
        /// folder.
        /// </summary>
        public static string UserProfile { get; } = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }
}
