/*
 * Settings MediatR request carrying an untyped settings object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Settings
{
    internal class UpdateAdvancedSettingsRequest :
        ApiRequestBase
    {
        public object Settings { get; }

        internal UpdateAdvancedSettingsRequest(object settings, Action<object> callback)
            : base(callback)
        {
            Settings = settings;
        }
    }
}
