/*
 * Modpack update request marking completion, carrying an untyped Args object and the callback to
 * its base.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateCompleteRequest : ApiRequestBase
    {
        internal McUpdateCompleteRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
