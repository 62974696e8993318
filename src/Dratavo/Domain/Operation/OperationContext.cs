namespace Dratavo.Domain.Operation
{
    using System;

    /// <summary>
    /// A class that provides an interface with which operations and services
    /// may interact to utilize features of the parent system.
    /// </summary>
    public class OperationContext : IOperationContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationContext"/> class.
        /// </summary>
        /// <param name="operationId">The unique identifier of the operation.</param>
        /// <param name="cancellationToken">The cancellation token for the operation.</param>
        /// <param name="operationProgress">An object with which an operation can report progress.</param>
        /// <param name="reportsStatus">Whether or not the operation wishes to report general status tied to a progress descriptor.</param>
        /// <param name="reportsNumericProgress">Whether or not the operation wished to report numeric progress tied to a progress bar.</param>
        public OperationContext(
            string operationId,
            ICancellationToken cancellationToken,
            IOperationProgress operationProgress,
            bool reportsStatus,
            bool reportsNumericProgress)
        {
            // Arguments are stored as given and none is null-checked. A null cancellationToken or
            // operationProgress fails only when a member later uses it.
            this.OperationId = operationId;
            this.CancellationToken = cancellationToken;
            this.OperationProgress = operationProgress;
            this.ReportsStatus = reportsStatus;
            this.ReportsNumericProgress = reportsNumericProgress;
        }

        /// <summary>
        /// Gets the unique identifier of the operation of this context.
        /// </summary>
        public string OperationId { get; }

        /// <summary>
        /// Gets the cancellation token for the operation of this context.
        /// </summary>
        public ICancellationToken CancellationToken { get; }

        /// <summary>
        /// Gets the operation progress with which to interact to report operation progress.
        /// </summary>
        public IOperationProgress OperationProgress { get; }

        /// <summary>
        /// Gets whether or not this context is capable of reporting general status tied to a progress descriptor.
        /// </summary>
        public bool ReportsStatus { get; }

        /// <summary>
        /// Gets whether or not this context is capable of reporting numeric progress tied to a progress bar.
        /// </summary>
        public bool ReportsNumericProgress { get; }

        /// <summary>
        /// Gets or sets the progress value in the range 0-100, inclusive.
        /// </summary>
        public int Progress
        {
            get
            {
                // Reads through to OperationProgress even when ReportsNumericProgress is false, so
                // it can return a value set by other code.
                return this.OperationProgress.Progress;
            }

            set
            {
                // Writes are dropped silently when this context does not report numeric progress.
                // No range check is made here, so the 0-100 range depends on the caller or
                // OperationProgress.
                if (this.ReportsNumericProgress)
                {
                    this.OperationProgress.Progress = value;
                }
            }
        }

        /// <summary>
        /// Updates general status tied to a specific progress.
        /// </summary>
        /// <param name="info">The information to use for the status.</param>
        public void UpdateStatusInfo(object info)
        {
            // Status updates are skipped entirely when ReportsStatus is false.
            if (!this.ReportsStatus)
            {
                return;
            }

            // notify keeps its default of true, and the returned flag is discarded.
            this.OperationProgress.UpdateStatusInfo(info);
        }

        /// <summary>
        /// Updates the download progress for the operation. This data is used to
        /// calculate an estimated bytes-per-second and estimated time remaining to
        /// complete the download.
        /// </summary>
        /// <param name="bytesReceived">Bytes received.</param>
        /// <param name="totalBytes">Total bytes that can be downloaded.</param>
        public void ReportDownloadProgress(long bytesReceived, long totalBytes)
        {
            // Forwarded whatever ReportsStatus or ReportsNumericProgress are set to.
            this.OperationProgress.ReportDownloadProgress(bytesReceived, totalBytes);
        }

        /// <summary>
        /// Creates a null IOperationContext that merely does nothing, this is useful for
        /// callers who do not need the context for progress updates, error reporting, status
        /// updates, etc. but just wish to use an API (that requires a context).
        /// </summary>
        public static IOperationContext CreateNullContext()
        {
            // Empty id, a never-cancelling token, a no-op progress and both report flags false, so
            // the Progress setter and UpdateStatusInfo return without effect. Each call builds new
            // objects.
            return new OperationContext(
                string.Empty,
                new NullCancellationToken(),
                new NullOperationProgress(),
                false,
                false);
        }
    }
}
