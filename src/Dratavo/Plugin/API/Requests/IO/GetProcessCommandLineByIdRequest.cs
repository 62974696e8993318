/*
 * Request for the command line of the process with the integer ProcessId, plus the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetProcessCommandLineByIdRequest : ApiRequestBase
    {
        internal GetProcessCommandLineByIdRequest(int processId, Action<object> callback) : base(callback)
        {
            ProcessId = processId;
        }

        public int ProcessId { get; }
    }
}
