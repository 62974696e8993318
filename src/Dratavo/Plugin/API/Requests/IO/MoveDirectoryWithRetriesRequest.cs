using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    /// <summary>
    /// Request to move a directory with retry logic for locked files/directories.
    /// </summary>
    internal class MoveDirectoryWithRetriesRequest : ApiRequestBase
    {
        /// <summary>
        /// Only carries the paths; any retry behaviour belongs to the handler, not this type.
        /// </summary>
        internal MoveDirectoryWithRetriesRequest(string source, string destination, Action<object> callback) : base(callback)
        {
            Source = source;
            Destination = destination;
        }

        public string Source { get; }

        public string Destination { get; }
    }
}
