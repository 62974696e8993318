/*
 * Request to create a zip archive, with its settings packed into one untyped CreateZipArgs object.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class CreateZipRequest : ApiRequestBase
    {
        internal CreateZipRequest(object createZipArgs, Action<object> callback) : base(callback)
        {
            CreateZipArgs = createZipArgs;
        }

        public object CreateZipArgs { get; }
    }
}
