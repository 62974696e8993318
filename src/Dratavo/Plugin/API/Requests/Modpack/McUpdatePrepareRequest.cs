/*
 * Modpack update request for the preparation step, carrying one untyped Args object and the
 * callback.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdatePrepareRequest : ApiRequestBase
    {
        internal McUpdatePrepareRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
