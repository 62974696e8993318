/*
 * Request to write bytes to a file, with its inputs carried in one untyped WriteFileBytesArgs
 * object plus the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class WriteFileBytesRequest : ApiRequestBase
    {
        internal WriteFileBytesRequest(object writeFileBytesArgs, Action<object> callback) : base(callback)
        {
            WriteFileBytesArgs = writeFileBytesArgs;
        }

        public object WriteFileBytesArgs { get; }
    }
}
