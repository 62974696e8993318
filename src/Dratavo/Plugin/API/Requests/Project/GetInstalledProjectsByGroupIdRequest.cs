/*
 * Project MediatR request holding an untyped Args object, set only in the constructor, with the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Project
{
    internal class GetInstalledProjectsByGroupIdRequest :
        ApiRequestBase
    {
        public object Args { get; private set; }

        internal GetInstalledProjectsByGroupIdRequest(object args, Action<object> callback)
         : base(callback)
        {
            Args = args;
        }
    }
}
