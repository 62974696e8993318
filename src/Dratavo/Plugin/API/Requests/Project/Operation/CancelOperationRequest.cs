/*
 * Operation MediatR request carrying an operation ID string with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project.Operation
{
    internal class CancelOperationRequest : 
        ApiRequestBase
    {
        public string OperationId { get; }

        internal CancelOperationRequest(string operationId, Action<object> callback)
            : base(callback)
        {
            OperationId = operationId;
        }
    }
}
