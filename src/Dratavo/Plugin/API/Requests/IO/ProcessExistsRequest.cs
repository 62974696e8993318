/*
 * Request asking whether a process with the integer ProcessId exists, plus the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ProcessExistsRequest : ApiRequestBase
    {
        internal ProcessExistsRequest(int processId, Action<object> callback) : base(callback)
        {
            ProcessId = processId;
        }

        public int ProcessId { get; }
    }
}
