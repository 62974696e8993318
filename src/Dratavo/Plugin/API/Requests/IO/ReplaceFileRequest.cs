/*
 * Request to replace a file, holding the Source and Destination path strings exactly as passed,
 * together with the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ReplaceFileRequest : ApiRequestBase
    {
        internal ReplaceFileRequest(string source, string destination, Action<object> callback) : base(callback)
        {
            Source = source;
            Destination = destination;
        }

        public string Source { get; }

        public string Destination { get; }
    }
}
