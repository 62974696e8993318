/*
 * Request to kill the process with the given ID. ProcessId is a public field that can be changed
 * after construction.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class KillProcessRequest : ApiRequestBase
    {
        public int ProcessId;

        internal KillProcessRequest(int processId, Action<object> callback) : base(callback)
        {
            ProcessId = processId;
        }
    }
}
