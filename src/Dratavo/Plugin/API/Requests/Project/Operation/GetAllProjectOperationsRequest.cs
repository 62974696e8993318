/*
 * Operation MediatR request with no data of its own beyond the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project.Operation
{
    internal class GetAllProjectOperationsRequest : 
        ApiRequestBase
    {
        internal GetAllProjectOperationsRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
