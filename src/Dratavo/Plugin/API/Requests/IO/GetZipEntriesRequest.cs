/*
 * Request to list the entries of a zip archive, with its input in an untyped Args object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetZipEntriesRequest : ApiRequestBase
    {
        internal GetZipEntriesRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
