/*
 * Request to append string content to the file at FilePath. Both strings are stored as given,
 * along with the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class AppendFileRequest : ApiRequestBase
    {
        internal AppendFileRequest(string filePath, string content, Action<object> callback) : base(callback)
        {
            FilePath = filePath;
            Content = content;
        }

        public string FilePath { get; }

        public string Content { get; }
    }
}
