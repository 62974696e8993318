/*
 * Modpack MediatR request holding an untyped Args object along with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class InternalCreateInstanceRequest :
        ApiRequestBase
    {
        public object Args { get; }

        internal InternalCreateInstanceRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
