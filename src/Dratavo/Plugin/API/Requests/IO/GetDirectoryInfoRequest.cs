/*
 * Request for information about the directory at Path, carried with its callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetDirectoryInfoRequest : ApiRequestBase
    {
        internal GetDirectoryInfoRequest(string path, Action<object> callback) : base(callback)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
