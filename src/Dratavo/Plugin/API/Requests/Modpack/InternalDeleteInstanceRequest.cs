/*
 * Modpack MediatR request carrying an instance ID and an operation ID, both strings, with the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class InternalDeleteInstanceRequest : 
        ApiRequestBase
    {
        public string InstanceId { get; }
        public string OperationId { get; }

        internal InternalDeleteInstanceRequest(string instanceId, string operationId, Action<object> callback)
            : base(callback)
        {
            InstanceId = instanceId;
            OperationId = operationId;
        }
    }
}
