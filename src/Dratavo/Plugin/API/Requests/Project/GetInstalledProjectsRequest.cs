/*
 * Project MediatR request holding an untyped Args object, set only in the constructor, and the
 * callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class GetInstalledProjectsRequest :
        ApiRequestBase
    {
        public object Args { get; private set; }

        internal GetInstalledProjectsRequest(object args, Action<object> callback)
         : base(callback)
        {
            Args = args;
        }
    }
}
