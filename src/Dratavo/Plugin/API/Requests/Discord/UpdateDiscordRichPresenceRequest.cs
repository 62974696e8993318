/*
 * Request carrying an untyped data object for a Discord rich presence update, which its handler
 * reads as DataObj.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Discord
{
    internal class UpdateDiscordRichPresenceRequest : ApiRequestBase
    {
        internal UpdateDiscordRichPresenceRequest(object dataObj, Action<object> callback) : base(callback)
        {
            DataObj = dataObj;
        }

        public object DataObj { get; }
    }
}
