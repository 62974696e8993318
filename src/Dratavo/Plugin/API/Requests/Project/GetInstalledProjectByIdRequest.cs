/*
 * Project MediatR request holding an untyped Args object, set only in the constructor, and the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class GetInstalledProjectByIdRequest :
        ApiRequestBase
    {
        public object Args { get; private set; }

        internal GetInstalledProjectByIdRequest(object args, Action<object> callback)
         : base(callback)
        {
            Args = args;
        }
    }
}
