/*
 * Project MediatR request carrying a game instance ID string together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class UpdateAllAddonsRequest :
        ApiRequestBase
    {
        public string GameInstanceID { get; }

        internal UpdateAllAddonsRequest(string gameInstanceID, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }
    }
}
