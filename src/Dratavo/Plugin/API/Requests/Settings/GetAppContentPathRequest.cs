/*
 * Settings MediatR request with no data beyond the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Settings
{
    internal class GetAppContentPathRequest :
        ApiRequestBase
    {
        internal GetAppContentPathRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
