/*
 * Project MediatR request carrying a game instance ID string and an integer addon ID, with the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class DeleteAddonSavedVariablesRequest :
        ApiRequestBase
    {
        public string GameInstanceID { get; }
        public int AddonID { get; }

        internal DeleteAddonSavedVariablesRequest(string gameInstanceID, int addonID, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceID;
            AddonID = addonID;
        }
    }
}
