/*
 * MediatR request with no parameters of its own, holding only the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class IsInternetAvailableRequest : 
        ApiRequestBase
    {
        internal IsInternetAvailableRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
