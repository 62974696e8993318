/*
 * Operation MediatR request carrying an enumerable of operation ID strings, readable only inside
 * the assembly, with the result callback.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Plugin.API.Requests.Project.Operation
{
    internal class DeleteProjectOperationRequest :
        ApiRequestBase
    {
        internal IEnumerable<string> OperationIds { get; }

        internal DeleteProjectOperationRequest(IEnumerable<string> operationIds, Action<object> callback)
             : base(callback)
        {
            OperationIds = operationIds;
        }
    }
}
