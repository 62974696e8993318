/*
 * Carries the modpack id, mod id, file id and install source that the handler forwards unchanged,
 * in that order, to InstallProjectToModpackAsync, along with the callback.
 */
using System;
using Dratavo.Domain.Games;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class InstallProjectToModpackRequest : ApiRequestBase
    {
        internal InstallProjectToModpackRequest(string modpackId, int modId, int fileId, InstallSource installSource, Action<object> callback) : base(callback)
        {
            ModpackId = modpackId;
            ModId = modId;
            FileId = fileId;
            InstallSource = installSource;
        }

        public string ModpackId { get; }

        public int ModId { get; }

        public int FileId { get; }

        public InstallSource InstallSource { get; }

        public object Extra { get; }
    }
}
