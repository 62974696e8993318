/*
 * Modpack MediatR request carrying a modpack ID and a game instance ID, both strings, with the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class LaunchModpackRequest :
        ApiRequestBase
    {
        public string ModpackId { get; }
        public string GameInstanceId { get; }

        internal LaunchModpackRequest(string modpackId, string gameInstanceId, Action<object> callback)
            : base(callback)
        {
            ModpackId = modpackId;
            GameInstanceId = gameInstanceId;
        }
    }
}
