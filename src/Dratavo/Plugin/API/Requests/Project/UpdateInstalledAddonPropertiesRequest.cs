/*
 * Project MediatR request carrying a game instance ID and an installed mod ID, both strings, and
 * an untyped properties object, plus the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class UpdateInstalledAddonPropertiesRequest : ApiRequestBase
    {
        public string GameInstanceID { get; }
        public string InstalledModId { get; }
        public object Properties { get; }

        internal UpdateInstalledAddonPropertiesRequest(string gameInstanceID, string installedModId, object properties, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceID;
            InstalledModId = installedModId;
            Properties = properties;
        }
    }
}
