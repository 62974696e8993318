/*
 * Request to download a file, with its download settings carried in one untyped DownloadFileArgs
 * object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class DownloadFileRequest : ApiRequestBase
    {
        internal DownloadFileRequest(object downloadFileArgs, Action<object> callback) : base(callback)
        {
            DownloadFileArgs = downloadFileArgs;
        }

        public object DownloadFileArgs { get; }
    }
}
