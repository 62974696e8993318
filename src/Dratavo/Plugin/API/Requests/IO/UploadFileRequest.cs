/*
 * Request to upload a file, with its settings packed into one untyped UploadFileArgs object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class UploadFileRequest : ApiRequestBase
    {
        internal UploadFileRequest(object uploadFileArgs, Action<object> callback) : base(callback)
        {
            UploadFileArgs = uploadFileArgs;
        }

        public object UploadFileArgs { get; }
    }
}
