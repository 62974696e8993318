using System;

namespace Dratavo.Plugin.API.Requests.Lifecycle
{
    /// <summary>
    /// API request to retrieve the current agent state/lifecycle information.
    /// </summary>
    internal class GetAgentStateRequest : ApiRequestBase
    {
        /// <summary>
        /// No input; only the callback is carried.
        /// </summary>
        internal GetAgentStateRequest(Action<object> callback) : base(callback)
        {
        }
    }
}
