/*
 * Request to copy a folder from Source to Destination, each a string path stored as given with the
 * callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class CopyFolderRequest : ApiRequestBase
    {
        internal CopyFolderRequest(string source, string destination, Action<object> callback) : base(callback)
        {
            Source = source;
            Destination = destination;
        }

        public string Source { get; }

        public string Destination { get; }
    }
}
