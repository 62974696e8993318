/*
 * Modpack MediatR request carrying an instance ID string plus integer mod and file IDs, together
 * with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class DownloadProjectFileRequest :
        ApiRequestBase
    {
        public string InstanceId { get; }
        public int ModId { get; }
        public int FileId { get; }

        internal DownloadProjectFileRequest(string instanceId, int modId, int fileId, Action<object> callback)
            : base(callback)
        {
            InstanceId = instanceId;
            ModId = modId;
            FileId = fileId;
        }
    }
}
