/*
 * Request to install a modloader for the instance InstanceId. Unlike every other request property
 * here, InstanceId has a public setter.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Minecraft.Modloader
{
    internal class InstallModloaderRequest : ApiRequestBase
    {
        internal InstallModloaderRequest(string instanceId, Action<object> callback) : base(callback)
        {
            InstanceId = instanceId;
        }

        public string InstanceId { get; set; }
    }
}
