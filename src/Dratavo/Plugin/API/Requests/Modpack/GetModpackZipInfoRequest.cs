/*
 * Wraps an untyped arguments object that its handler parses to find the source zip path.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class GetModpackZipInfoRequest : ApiRequestBase
    {
        internal GetModpackZipInfoRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
