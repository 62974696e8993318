/*
 * Modpack MediatR request holding an untyped Args object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McInstallModpackRequest :
        ApiRequestBase
    {
        public object Args { get; }

        internal McInstallModpackRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
