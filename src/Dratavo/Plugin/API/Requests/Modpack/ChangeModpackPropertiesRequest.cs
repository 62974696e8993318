/*
 * Modpack MediatR request carrying a modpack ID string and an untyped properties object, with the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    internal class ChangeModpackPropertiesRequest :
        ApiRequestBase
    {
        public string ModpackId { get; }
        public object Properties { get; }

        internal ChangeModpackPropertiesRequest(string modpackId, object properties, Action<object> callback)
            : base(callback)
        {
            ModpackId = modpackId;
            Properties = properties;
        }
    }
}
