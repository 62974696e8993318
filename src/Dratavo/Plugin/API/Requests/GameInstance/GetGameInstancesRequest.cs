/*
 * Parameterless request for game instances that carries only its callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.GameInstance
{
    internal class GetGameInstancesRequest : ApiRequestBase
    {
        internal GetGameInstancesRequest(Action<object> callback) : base(callback)
        {
        }
    }
}
