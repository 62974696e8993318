/*
 * Modpack update request to back up the instance, with its input in one untyped Args object and
 * the callback.
 */
using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class McUpdateBackupInstanceRequest : ApiRequestBase
    {
        internal McUpdateBackupInstanceRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
