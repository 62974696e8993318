/*
 * Project MediatR request carrying a game instance ID string and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class CheckGamePrerequisitesRequest : 
        ApiRequestBase
    {
        public string GameInstanceID { get; }

        internal CheckGamePrerequisitesRequest(string gameInstanceID, Action<object> callback)
            : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }
    }
}
