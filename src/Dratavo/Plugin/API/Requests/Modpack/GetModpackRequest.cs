/*
 * Modpack MediatR request carrying one modpack ID string and the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class GetModpackRequest :
        ApiRequestBase
    {
        public string ModpackId { get; }

        internal GetModpackRequest(string modpackId, Action<object> callback)
            : base(callback)
        {
            ModpackId = modpackId;
        }
    }
}
