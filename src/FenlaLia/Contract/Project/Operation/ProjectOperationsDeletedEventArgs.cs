/*
 * Lists the ids of the project operations removed in one event.
 */
using System;

namespace FenlaLia.Contract.Project.Operation
{
    public class ProjectOperationsDeletedEventArgs : EventArgs
	{
		public string[] operationIds { get; set; }
	}
}
