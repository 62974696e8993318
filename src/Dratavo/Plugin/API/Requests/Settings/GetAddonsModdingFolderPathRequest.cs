/*
 * Payload-free request; the handler answers it by calling back with the folder path.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Settings
{
    internal class GetAddonsModdingFolderPathRequest : ApiRequestBase
    {
        internal GetAddonsModdingFolderPathRequest(Action<object> callback) : base(callback)
        {
        }
    }
    
}
