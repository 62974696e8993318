using System;
using System.Threading.Tasks;
using Dratavo.Domain.Operation;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// One unit of install work; tasks form a tree under RootInstallTask.
    /// </summary>
    public interface IInstallTask
    {
        Guid ID { get; }

        event EventHandler Canceled;

        InstallToken Token { get; }

        /// <summary>
        /// The task at the top of this task's tree.
        /// </summary>
        IInstallTask RootInstallTask { get; }

        //Identify whether the Task will provide its own status updates
        ProgressReportType ReportsStatusType { get; }
        /// <summary>
        /// True when the task provides its own status text.
        /// </summary>
        bool ReportsStatus { get; }

        //Identify whether the Task will provide its own numeric progress update
        bool ReportsNumericProgress { get; }

        IOperationContext OperationContext { get; }

        /// <summary>
        /// Runs the task through its manager's queue.
        /// </summary>
        Task<object> RunAsync();

        event InstallTaskCompletedEventHandler Completed;

        /// <summary>
        /// Raises Completed with the given result.
        /// </summary>
        Task SignalCompletedAsync(InstallTaskCompletedEventArgs args);

        void Cancel();

        /// <summary>
        /// Runs the task at once instead of waiting in a queue.
        /// </summary>
        Task<object> RunImmediatelyAsync();

        /// <summary>
        /// Verify if one install task is the same as another install task.
        /// </summary>
        /// <param name="installTask">Another install task.</param>
        /// <returns></returns>
        bool IsSameAs(IInstallTask installTask);

        /// <summary>
        /// Completes when the task finishes, carrying the completion arguments.
        /// </summary>
        Task<InstallTaskCompletedEventArgs> WaitForCompletionAsync();
    }
}
