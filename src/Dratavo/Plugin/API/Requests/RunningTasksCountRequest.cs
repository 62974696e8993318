/*
 * MediatR request with no parameters, holding only the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class RunningTasksCountRequest : 
        ApiRequestBase
    {
        internal RunningTasksCountRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
