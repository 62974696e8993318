/*
 * Request to rename a file from the Source path to the Destination path, both kept as given with
 * the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class RenameFileRequest : ApiRequestBase
    {
        internal RenameFileRequest(string source, string destination, Action<object> callback) : base(callback)
        {
            Source = source;
            Destination = destination;
        }

        public string Source { get; }

        public string Destination { get; }
    }
}
