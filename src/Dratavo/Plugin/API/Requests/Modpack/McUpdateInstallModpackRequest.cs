/*
 * Modpack update request to install the modpack, with its input held in an untyped Args object.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateInstallModpackRequest : ApiRequestBase
    {
        internal McUpdateInstallModpackRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
