/*
 * Request pairing a game instance ID with an untyped Options object holding the properties to
 * update. Both are stored exactly as passed.
 */
using System;

namespace Dratavo.Plugin.API.Requests.GameInstance
{
    internal class UpdateGameInstancePropertiesRequest : ApiRequestBase
    {
        internal UpdateGameInstancePropertiesRequest(string gameInstanceID, object options, Action<object> callback) : base(callback)
        {
            GameInstanceID = gameInstanceID;
            Options = options;
        }

        public string GameInstanceID { get; }

        public object Options { get; }
    }
}
