/*
 * Request to copy a file, with its parameters packed into a single untyped CopyFileArgs object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class CopyFileRequest : ApiRequestBase
    {
        internal CopyFileRequest(object copyFileArgs, Action<object> callback) : base(callback)
        {
            CopyFileArgs = copyFileArgs;
        }

        public object CopyFileArgs { get; }
    }
}
