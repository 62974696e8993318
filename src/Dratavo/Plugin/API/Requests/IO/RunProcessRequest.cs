/*
 * Request to run a process, with its launch settings carried in one untyped RunProcessArgs object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class RunProcessRequest : ApiRequestBase
    {
        internal RunProcessRequest(object runProcessArgs, Action<object> callback) : base(callback)
        {
            RunProcessArgs = runProcessArgs;
        }

        public object RunProcessArgs { get; }
    }
}
