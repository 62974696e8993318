/*
 * Carries the raw, not yet parsed link arguments and the callback that the handler invokes with
 * its result.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class CreateSymbolicLinkRequest : ApiRequestBase
    {
        internal CreateSymbolicLinkRequest(object createSymbolicLinkArgs, Action<object> callback) : base(callback)
        {
            this.CreateSymbolicLinkArgs = createSymbolicLinkArgs;
        }

        public object CreateSymbolicLinkArgs { get; }
    }
}
