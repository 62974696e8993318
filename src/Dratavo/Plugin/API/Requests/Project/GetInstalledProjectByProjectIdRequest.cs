/*
 * Project MediatR request holding an untyped Args object, set only in the constructor, plus the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class GetInstalledProjectByProjectIdRequest :
        ApiRequestBase
    {
        public object Args { get; private set; }

        internal GetInstalledProjectByProjectIdRequest(object args, Action<object> callback)
         : base(callback)
        {
            Args = args;
        }
    }
}
