/*
 * Immutable request that holds untyped export data, an operation id and the callback for the
 * result.
 */
using System;
using Dratavo.Plugin.API.Requests;

namespace Dratavo.Plugin.API.Requests.Modpack
{
    class ExportModpackRequest : ApiRequestBase
    {
        internal ExportModpackRequest(object exportData, string operationId, Action<object> callback) : base(callback)
        {
            this.ExportData = exportData;
            this.OperationId = operationId;
        }

        /// <summary>
        /// This is kept as object, and the handler parses it from JSON into a request model.
        /// </summary>
        public object ExportData { get; }
        public string OperationId { get; }
    }
}
