using Dratavo.Plugin.API.Requests;
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    /// <summary>
    /// Request to install an addon mod.
    /// </summary>
    internal class McUpdateInstallAddonRequest : ApiRequestBase
    {
        /// <summary>
        /// Args is stored exactly as given; this type neither validates nor copies it.
        /// </summary>
        internal McUpdateInstallAddonRequest(object args, Action<object> callback) : base(callback)
        {
            Args = args;
        }

        public object Args { get; }
    }
}
