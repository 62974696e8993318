/*
 * MediatR request carrying an untyped client info object together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class UpdateClientSessionInfoRequest :
        ApiRequestBase
    {
        public object ClientInfo { get; }

        internal UpdateClientSessionInfoRequest(object clientInfo, Action<object> callback)
            : base(callback)
        {
            ClientInfo = clientInfo;
        }
    }
}
