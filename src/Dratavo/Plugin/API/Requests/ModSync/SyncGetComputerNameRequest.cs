/*
 * Mod sync MediatR request with no data beyond the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncGetComputerNameRequest : ApiRequestBase
    {
        internal SyncGetComputerNameRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
