/*
 * Request for the hidden directories under RootPath, carried with its callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetHiddenDirectoriesRequest : ApiRequestBase
    {
        internal GetHiddenDirectoriesRequest(string rootPath, Action<object> callback) : base(callback)
        {
            RootPath = rootPath;
        }

        public string RootPath { get; }
    }
}
