/*
 * Request to read the file at FilePath, carried with the callback for its content.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ReadFileRequest : ApiRequestBase
    {
        internal ReadFileRequest(string filePath, Action<object> callback) : base(callback)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
