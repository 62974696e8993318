/*
 * Modpack MediatR request with no data of its own beyond the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class InternalSaveInstanceToDiskRequest :
        ApiRequestBase
    {

        internal InternalSaveInstanceToDiskRequest(Action<object> callback)
            : base(callback)
        {
        }
    }
}
