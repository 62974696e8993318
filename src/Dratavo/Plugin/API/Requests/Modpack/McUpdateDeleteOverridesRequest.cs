/*
 * Modpack update request to delete overrides, with its input in one untyped Args object plus the
 * callback.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateDeleteOverridesRequest : ApiRequestBase
    {
        internal McUpdateDeleteOverridesRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
