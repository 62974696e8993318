/*
 * Settings MediatR request carrying an untyped settings object with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Settings
{
    internal class UpdateAddonSettingsRequest :
        ApiRequestBase
    {
        public object Settings { get; }

        internal UpdateAddonSettingsRequest(object settings, Action<object> callback)
            : base(callback)
        {
            Settings = settings;
        }
    }
}
