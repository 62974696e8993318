/*
 * Modpack MediatR request passing an untyped Args object along with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McInstallCancelCleanupRequest : 
        ApiRequestBase
    {
        public object Args { get; }

        internal McInstallCancelCleanupRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
