/*
 * Request to extract a file, with its settings carried in one untyped ExtractFileArgs object plus
 * the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ExtractFileRequest : ApiRequestBase
    {
        internal ExtractFileRequest(object extractFileArgs, Action<object> callback) : base(callback)
        {
            ExtractFileArgs = extractFileArgs;
        }

        public object ExtractFileArgs { get; }
    }
}
