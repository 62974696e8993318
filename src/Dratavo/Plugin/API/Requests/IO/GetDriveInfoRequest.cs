using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    /// <summary>
    /// Request to get drive information for a path.
    /// </summary>
    internal class GetDriveInfoRequest : ApiRequestBase
    {
        /// <summary>
        /// Drive lookup happens in the handler; this type only carries the path.
        /// </summary>
        internal GetDriveInfoRequest(string path, Action<object> callback) : base(callback)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
