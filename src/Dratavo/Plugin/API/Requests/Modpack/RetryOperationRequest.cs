/*
 * Carries the string id of an operation to retry; the handler forwards it without parsing.
 */
using System;
using Dratavo.Domain.Modpacks;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class RetryOperationRequest : ApiRequestBase
    {
        internal RetryOperationRequest(string operationId, Action<object> callback) : base(callback)
        {
            OperationId = operationId;
        }

        public string OperationId { get; }
    }
}
