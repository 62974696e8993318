/*
 * Modpack MediatR request carrying an install path string, with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class DeleteInstanceFilesRequest :
        ApiRequestBase
    {
        public string InstallPath { get; }

        internal DeleteInstanceFilesRequest(string installPath, Action<object> callback)
            : base(callback)
        {
            InstallPath = installPath;
        }
    }
}
