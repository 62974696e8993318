/*
 * Request to put a file, with all its inputs in one untyped PutFileArgs object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class PutFileRequest : ApiRequestBase
    {
        internal PutFileRequest(object putFileArgs, Action<object> callback) : base(callback)
        {
            PutFileArgs = putFileArgs;
        }

        public object PutFileArgs { get; }
    }
}
