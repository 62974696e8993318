/*
 * Request for the command lines of processes matched by name, with its input in an untyped Args
 * object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetProcessesCommandLineByNameRequest : ApiRequestBase
    {
        internal GetProcessesCommandLineByNameRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
