/*
 * Parameterless MediatR request that carries only the result callback to its handler.
 */
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class GetDrivesRequest :
        ApiRequestBase
    {
        internal GetDrivesRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
