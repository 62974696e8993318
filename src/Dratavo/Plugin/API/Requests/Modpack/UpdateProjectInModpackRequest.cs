/*
 * Carries the modpack id, mod id and target file id that the handler forwards, in that order, to
 * UpdateProjectInModpackAsync.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class UpdateProjectInModpackRequest : ApiRequestBase
    {
        internal UpdateProjectInModpackRequest(string modpackId, int modId, int fileId, Action<object> callback) : base(callback)
        {
            ModpackId = modpackId;
            ModId = modId;
            FileId = fileId;
        }

        public string ModpackId { get; }

        public int ModId { get; }

        public int FileId { get; }
    }
}
