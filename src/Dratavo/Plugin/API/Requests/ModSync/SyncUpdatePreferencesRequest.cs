/*
 * Mod sync MediatR request carrying a Guid string and an untyped options object, plus the result
 * callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.ModSync
{
    internal class SyncUpdatePreferencesRequest :
        ApiRequestBase
    {
        public string Guid { get; }
        public object Options { get; }

        internal SyncUpdatePreferencesRequest(string guid, object options, Action<object> callback)
            : base(callback)
        {
            Guid = guid;
            Options = options;
        }
    }
}
