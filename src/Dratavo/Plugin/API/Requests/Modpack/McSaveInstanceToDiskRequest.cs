/*
 * Modpack MediatR request carrying a single instance ID string together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McSaveInstanceToDiskRequest :
        ApiRequestBase
    {
        public string InstanceId { get; }

        internal McSaveInstanceToDiskRequest(string instanceId, Action<object> callback)
            : base(callback)
        {
            InstanceId = instanceId;
        }
    }
}
