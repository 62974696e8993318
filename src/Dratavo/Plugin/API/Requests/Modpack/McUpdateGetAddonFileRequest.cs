/*
 * Modpack update request to get an addon file, with its input held in an untyped Args object.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateGetAddonFileRequest : ApiRequestBase
    {
        internal McUpdateGetAddonFileRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
