/*
 * Request asking for game instances by a sequence of string IDs. The sequence is kept as the same
 * reference the caller passed, and it is not checked.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Plugin.API.Requests.GameInstance
{
    internal class GetGameInstancesByIDRequest : ApiRequestBase
    {
        internal GetGameInstancesByIDRequest(IEnumerable<string> ids, Action<object> callback) : base(callback)
        {
            IDs = ids;
        }

        public IEnumerable<string> IDs { get; }
    }
}
