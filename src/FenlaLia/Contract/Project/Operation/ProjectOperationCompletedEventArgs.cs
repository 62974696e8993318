/*
 * Defines the event arguments for a finished project operation and for progress on one. Both
 * expose the originating request through a getter with a private setter, so outside code cannot
 * assign it, while every other field is publicly settable. The error and canceled fields are
 * nullable so they can be absent.
 */
using FenlaLia.Contract.Instance;
using Newtonsoft.Json;
using System;

namespace FenlaLia.Contract.Project.Operation
{
    public class ProjectOperationCompletedEventArgs : EventArgs
    {
		public InstallProjectRequest request { get; private set; }
		public string parentInstanceId { get; set; }
		public string instanceId { get; set; }
		public int addonId { get; set; }
		public int fileId { get; set; }
		public bool success { get; set; }
		public OperationCompletionReason status { get; set; }
		public OperationErrorReason? error { get; set; }
		public string errorReason { get; set; }
		public bool? canceled { get; set; }
	}

	public class ProjectOperationProgressEventArgs : EventArgs
	{
		public InstallProjectRequest request { get; private set; }
		public string status { get; set; }
		public string message { get; set; }
		public int progress { get; set; }
		public string error { get; set; }
		public string errorReason { get; set; }
		public bool? canceled { get; set; }
		public long downloadedBytes { get; set; }
		public long totalBytes { get; set; }
	}
}
