using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    /// <summary>
    /// Request to check if a folder is locked by any process.
    /// </summary>
    internal class IsFolderLockedRequest : ApiRequestBase
    {
        /// <summary>
        /// The path is stored as given; the lock test runs in the handler.
        /// </summary>
        internal IsFolderLockedRequest(string folderPath, Action<object> callback) : base(callback)
        {
            FolderPath = folderPath;
        }

        public string FolderPath { get; }
    }
}
