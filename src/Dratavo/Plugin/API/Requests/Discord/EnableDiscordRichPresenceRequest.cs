/*
 * Request carrying a single Enable flag for Discord rich presence, with the callback handed to the
 * base class.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Discord
{
    internal class EnableDiscordRichPresenceRequest : ApiRequestBase
    {
        internal EnableDiscordRichPresenceRequest(bool enable, Action<object> callback) : base(callback)
        {
            Enable = enable;
        }

        public bool Enable { get; }
    }
}
