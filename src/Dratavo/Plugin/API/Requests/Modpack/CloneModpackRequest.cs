/*
 * Modpack MediatR request wrapping an untyped data object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class CloneModpackRequest :
        ApiRequestBase
    {
        public object DataObj { get; }

        internal CloneModpackRequest(object dataObj, Action<object> callback)
            : base(callback)
        {
            DataObj = dataObj;
        }
    }
}
