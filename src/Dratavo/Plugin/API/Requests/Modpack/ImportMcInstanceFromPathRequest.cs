/*
 * Modpack MediatR request carrying an install path string with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class ImportMcInstanceFromPathRequest :
        ApiRequestBase
    {
        public string InstallPath { get; }

        internal ImportMcInstanceFromPathRequest(string installPath, Action<object> callback)
            : base(callback)
        {
            InstallPath = installPath;
        }
    }
}
