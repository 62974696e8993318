/*
 * Settings MediatR request carrying an untyped settings object along with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Settings
{
    internal class UpdateGamesSettingsRequest :
        ApiRequestBase
    {
        public object Settings { get; }

        internal UpdateGamesSettingsRequest(object settings, Action<object> callback)
            : base(callback)
        {
            Settings = settings;
        }
    }
}
