/*
 * Request to delete the folder at FolderPath, with the callback that receives the outcome.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class DeleteFolderRequest : ApiRequestBase
    {
        internal DeleteFolderRequest(string folderPath, Action<object> callback) : base(callback)
        {
            FolderPath = folderPath;
        }

        public string FolderPath { get; }
    }
}
