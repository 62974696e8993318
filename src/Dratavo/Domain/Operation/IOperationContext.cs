using System;
using System.Threading;

namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// State for one running operation: its id, progress and cancellation.
    /// </summary>
    public interface IOperationContext
    {
        /// <summary>
        /// The cancellation token for this operation.
        /// </summary>
        ICancellationToken CancellationToken { get; }
        /// <summary>
        /// The progress report for this operation.
        /// </summary>
        IOperationProgress OperationProgress { get; }
        /// <summary>
        /// The unique id for this operation.
        /// </summary>
        string OperationId { get; }
        /// <summary>
        /// True if the progress for this operation should be reported.
        /// </summary>
        bool ReportsStatus { get; }
        /// <summary>
        /// True if the actual progress numbers should be reported.
        /// </summary>
        bool ReportsNumericProgress { get; }
        /// <summary>
        /// The current progress number of this operation.
        /// </summary>
        /// <remarks>This setter exists for backwards compatibility - in many places in code the Progress number is reset to 0 and this setter supports the setter setting the value to 0 again</remarks> 
        int Progress { get; set; }

        /// <summary>
        /// Passes status information on to the progress display.
        /// </summary>
        void UpdateStatusInfo(object info);

        /// <summary>
        /// bytesReceived is for this update only and totalBytes is the whole download.
        /// </summary>
        void ReportDownloadProgress(long bytesReceived, long totalBytes);
    }
}
