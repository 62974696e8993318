/*
 * Request naming one game instance by its string ID to be launched, with the callback for the
 * outcome.
 */
using System;

namespace Dratavo.Plugin.API.Requests.GameInstance
{
    internal class LaunchGameInstanceRequest : ApiRequestBase
    {
        internal LaunchGameInstanceRequest(string gameInstanceID, Action<object> callback) : base(callback)
        {
            GameInstanceID = gameInstanceID;
        }

        public string GameInstanceID { get; }
    }
}
