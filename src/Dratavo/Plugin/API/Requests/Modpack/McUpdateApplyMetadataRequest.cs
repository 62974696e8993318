/*
 * Modpack MediatR request passing an untyped Args object together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateApplyMetadataRequest :
        ApiRequestBase
    {
        public object Args { get; }

        internal McUpdateApplyMetadataRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
