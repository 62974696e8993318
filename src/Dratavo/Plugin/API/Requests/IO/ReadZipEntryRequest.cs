/*
 * Request to read one entry from a zip archive, with its input held in an untyped Args object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ReadZipEntryRequest : ApiRequestBase
    {
        internal ReadZipEntryRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
