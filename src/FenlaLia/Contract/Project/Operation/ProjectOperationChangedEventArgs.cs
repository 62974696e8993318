/*
 * Carries the fields of a project operation update as an event argument; status and projectType
 * are plain strings here, not the enum types that ProjectOperationItemModel uses.
 */
using System;

namespace FenlaLia.Contract.Project.Operation
{
    public class ProjectOperationChangedEventArgs : EventArgs
    {
		public string operationId { get; set; }
		public int gameId { get; set; }
		public int projectId { get; set; }
		public int fileId { get; set; }
		public string title { get; set; }
		public string status { get; set; }
		public string author { get; set; }
		public string thumbnailUrl { get; set; }
		public string instanceId { get; set; }
		public string fileName { get; set; }
		public string projectType { get; set; }
		public string parentInstanceId { get; set; }
	}
}
