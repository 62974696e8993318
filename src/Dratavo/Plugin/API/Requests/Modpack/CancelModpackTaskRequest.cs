/*
 * Modpack MediatR request carrying an instance ID string together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class CancelModpackTaskRequest : 
        ApiRequestBase
    {
        public string InstanceId { get; }

        internal CancelModpackTaskRequest(string instanceId, Action<object> callback)
            : base(callback)
        {
            InstanceId = instanceId;
        }
    }
}
