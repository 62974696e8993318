/*
 * A flat request that describes one project operation for an insert-or-update call: its identity,
 * status, project and file details, and the instance it belongs to.
 */
using System;
using FenlaLia.Contract;
using FenlaLia.Contract.Mods.Files;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project.Operation
{
    /// <summary>
    /// <para>Arguments for <strong><em>Dratavo.Project.Operation.Upsert</em></strong></para>
    /// <para>Operation to insert or update project operations</para>
    /// </summary>
    public class UpsertProjectOperationArgs : BaseServiceRequest<UpsertProjectOperationArgs>
    {
        public string OperationId { get; set; }
        public int GameId { get; set; }
        public ProjectOperationStatusType Status { get; set; }
        public int ProjectId { get; set; }
        public int FileId { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string ThumbnailUrl { get; set; }
        /// <summary>
        /// CreationDate is a plain DateTime, so its time zone kind is whatever the caller sets.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public string InstanceId { get; set; }
        /// <summary>
        /// CanRetry is a plain bool, so an omitted value deserializes as false.
        /// </summary>
        public bool CanRetry { get; set; }
        public ProjectType ProjectType { get; set; }
        public ProjectOperationType OperationType { get; set; }
        public string FileName { get; set; }
    }
}
