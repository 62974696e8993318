/*
 * Request to create the folder at the given path string, carried with its callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class CreateFolderRequest : ApiRequestBase
    {
        internal CreateFolderRequest(string folder, Action<object> callback) : base(callback)
        {
            Folder = folder;
        }

        public string Folder { get; }
    }
}
