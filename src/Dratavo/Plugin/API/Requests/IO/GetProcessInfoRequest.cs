/*
 * Request for information on one process by integer ID. Unlike most requests here, its constructor
 * is public.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetProcessInfoRequest : ApiRequestBase
    {
        public GetProcessInfoRequest(int processId, Action<object> callback) : base(callback)
        {
            ProcessId = processId;
        }

        public int ProcessId { get; }
    }
}
