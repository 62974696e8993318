/*
 * Project MediatR request holding an untyped Args object and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class InstallProjectsRequest : ApiRequestBase
    {
        public object Args { get; }

        internal InstallProjectsRequest(object args, Action<object> callback)
            : base(callback)
        {
            Args = args;
        }
    }
}
