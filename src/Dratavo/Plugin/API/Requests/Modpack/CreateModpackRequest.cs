/*
 * Modpack MediatR request holding an untyped data object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class CreateModpackRequest : 
        ApiRequestBase
    {
        public object DataObj { get; }

        internal CreateModpackRequest(object dataObj, Action<object> callback)
            : base(callback)
        {
            DataObj = dataObj;
        }
    }
}
