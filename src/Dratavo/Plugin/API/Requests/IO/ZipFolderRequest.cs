/*
 * Request to zip a folder, with its settings packed into one untyped ZipFolderArgs object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ZipFolderRequest : ApiRequestBase
    {
        internal ZipFolderRequest(object zipFolderArgs, Action<object> callback) : base(callback)
        {
            ZipFolderArgs = zipFolderArgs;
        }

        public object ZipFolderArgs { get; }
    }
}
