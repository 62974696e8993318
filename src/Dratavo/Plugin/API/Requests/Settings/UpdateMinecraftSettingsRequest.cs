/*
 * Settings MediatR request carrying an untyped settings object together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Settings
{
    internal class UpdateMinecraftSettingsRequest :
        ApiRequestBase
    {
        public object Settings { get; }

        internal UpdateMinecraftSettingsRequest(object settings, Action<object> callback)
            : base(callback)
        {
            Settings = settings;
        }
    }
}
