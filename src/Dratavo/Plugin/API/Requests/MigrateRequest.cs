/*
 * Request object carrying the override flag that the migration handler passes to the
 * initialization service.
 */
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class MigrateRequest : ApiRequestBase
    {
        internal MigrateRequest(bool overrideExisting, Action<object> callback) : base(callback)
        {
            OverrideExisting = overrideExisting;
        }

        public bool OverrideExisting { get; }
    }
}
