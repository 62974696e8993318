/*
 * Parameterless request to cancel game detection that carries only its callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Games
{
    internal class CancelDetectGamesRequest : ApiRequestBase
    {
        internal CancelDetectGamesRequest(Action<object> callback) : base(callback)
        {
        }
    }
}
