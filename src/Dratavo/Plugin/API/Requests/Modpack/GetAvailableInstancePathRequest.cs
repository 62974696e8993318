/*
 * Modpack MediatR request passing an untyped Args object together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class GetAvailableInstancePathRequest :
        ApiRequestBase
    {
        public object Args { get; }

        internal GetAvailableInstancePathRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
