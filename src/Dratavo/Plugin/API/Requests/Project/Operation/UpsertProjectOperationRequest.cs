/*
 * Operation MediatR request carrying an untyped operation object, readable only within the
 * assembly, plus the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project.Operation
{
    internal class UpsertProjectOperationRequest :
        ApiRequestBase
    {
        internal object Operation { get; }

        internal UpsertProjectOperationRequest(object operation, Action<object> callback)
            : base(callback)
        {
            Operation = operation;
        }
    }
}
