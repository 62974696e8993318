using System;
using System.Linq;

namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// Progress report information.
    /// </summary>
    /// <remarks>Data from this class is used to update the in-app information dialog progress bar.</remarks>
    public interface IOperationProgress
    {
        /// <summary>
        /// The current progress number.
        /// </summary>
        int Progress { get; set; }
        /// <summary>
        /// True to automatically update the progress number by 1.
        /// </summary>
        bool RollupProgress { get; }

        /// <summary>
        /// Get the next progress number relative to the last progress number.
        /// </summary>
        /// <param name="isLastInterval">True if this is the final progress number.</param>
        int GetNextProgressInterval(bool isLastInterval = false);
        /// <summary>
        /// Update the information displayed in the information dialog with this operation.
        /// </summary>
        /// <param name="info">Information data relayed to the user.</param>
        /// <param name="notify">True to also invoke the notification methods on the UI.</param>
        bool UpdateStatusInfo(object info, bool notify = true);

        /// <summary>
        /// Update the information displayed in the information dialog with this operation.
        /// </summary>
        /// <param name="bytesReceived">bytes downloaded this update</param>
        /// <param name="totalBytes">total bytes all time</param>
        void ReportDownloadProgress(long bytesReceived, long totalBytes);
    }
}
