/*
 * Modpack update request to read the pack's installed projects, with its input in an untyped Args
 * object plus the callback.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateReadInstalledPackProjectsRequest : ApiRequestBase
    {
        internal McUpdateReadInstalledPackProjectsRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
