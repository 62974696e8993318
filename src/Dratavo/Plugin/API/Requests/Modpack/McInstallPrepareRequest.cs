/*
 * Modpack MediatR request carrying an untyped Args object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McInstallPrepareRequest :
        ApiRequestBase
    {
        public object Args { get; }

        internal McInstallPrepareRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
