/*
 * Modpack MediatR request passing an untyped Args object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class DuplicateMcInstanceFileRequest : 
        ApiRequestBase
    {
        public object Args { get; }

        internal DuplicateMcInstanceFileRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
