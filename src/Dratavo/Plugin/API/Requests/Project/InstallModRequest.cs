/*
 * Project MediatR request carrying a game instance ID string, integer mod and file IDs and an
 * InstallSource value from the games domain, together with the result callback.
 */
using Dratavo.Domain.Games;
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class InstallModRequest :
        ApiRequestBase
    {
        public string GameInstanceID { get; }
        public int ModID { get; }
        public int FileID { get; }
        public InstallSource InstallSource { get; }
        public object Extra { get; }

        internal InstallModRequest(string gameInstanceID, int modID, int fileID, InstallSource installSource, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceID;
            ModID = modID;
            FileID = fileID;
            InstallSource = installSource;
        }
    }
}
