/*
 * Wraps an untyped arguments object that its handler parses into an install model.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class InstallModpackRequest : ApiRequestBase
    {
        internal InstallModpackRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
