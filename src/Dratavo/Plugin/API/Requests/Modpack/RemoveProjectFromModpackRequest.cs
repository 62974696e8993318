/*
 * Carries a modpack id and an array of project ids that the handler removes in one service call.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class RemoveProjectFromModpackRequest : ApiRequestBase
    {
        internal RemoveProjectFromModpackRequest(string modpackId, int[] projectIds, Action<object> callback) : base(callback)
        {
            ModpackId = modpackId;
            ProjectIds = projectIds;
        }

        public string ModpackId { get; }

        public int[] ProjectIds { get; }
    }
}
