/*
 * MediatR request that carries the initialization settings as an untyped object together with the
 * result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class InitRequest :
        ApiRequestBase
    {
        public object InitializationSettingsJson { get; }

        internal InitRequest(object initializationSettingsJson, Action<object> callback)
            : base(callback)
        {
            InitializationSettingsJson = initializationSettingsJson;
        }
    }
}
