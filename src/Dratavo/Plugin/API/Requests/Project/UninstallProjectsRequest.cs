/*
 * Project MediatR request carrying a game instance ID string and an array of installed project ID
 * strings, with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class UninstallProjectsRequest :
        ApiRequestBase
    {
        public string GameInstanceID { get; }
        public string[] InstalledProjectIDs { get; }

        internal UninstallProjectsRequest(string gameInstanceId, string[] installedProjectIDs, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceId;
            InstalledProjectIDs = installedProjectIDs;
        }
    }
}
