/*
 * Holds the id of the game instance whose prerequisites should be checked, plus the callback that
 * receives the result.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods
{
    internal class CheckGamePrerequisitesRequest : ApiRequestBase
    {
        internal CheckGamePrerequisitesRequest(string gameInstanceID, Action<object> callback)
        : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }
        
        public string GameInstanceID { get; }
    }
}
