/*
 * Request for information about the file at Path, carried with its callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetFileInfoRequest : ApiRequestBase
    {
        internal GetFileInfoRequest(string path, Action<object> callback) : base(callback)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
