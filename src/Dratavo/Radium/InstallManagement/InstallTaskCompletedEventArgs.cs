/*
 * Carries the outcome of a finished install task: the task, its completion reason, any result and,
 * through the second constructor, an exception. The first constructor leaves Exception null.
 */
using Dratavo.Domain.Projects.Operation;
using System;

namespace Dratavo.Radium.InstallManagement
{
	public class InstallTaskCompletedEventArgs : EventArgs
	{
		public OperationCompletionReason Reason { get; private set; }

		public Exception Exception { get; private set; }

		public object Result { get; private set; }

		public IInstallTask Task { get; private set; }

		public InstallTaskCompletedEventArgs(IInstallTask task, OperationCompletionReason reason, object result = null)
		{
			Reason = reason;
			Result = result;
			Task = task;
		}

		public InstallTaskCompletedEventArgs(IInstallTask task, OperationCompletionReason reason, Exception ex, object result = null)
		{
			Reason = reason;
			Exception = ex;
			Result = result;
			Task = task;
		}

		public void Invalidate()
		{
			// Only Reason changes; Exception and Result keep their values, so a handler can turn a
			// completed outcome into an error.
			Reason = OperationCompletionReason.Error;
		}
	}

}
