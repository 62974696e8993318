namespace Dratavo.Domain.Operation
{
    /// <summary>
    /// An operation progress that does nothing.
    /// </summary>
    public class NullOperationProgress : IOperationProgress
    {
        /// <summary>
        /// Always 0
        /// </summary>
        public int Progress { get { return 0; } set { } }

        /// <summary>
        /// Always false
        /// </summary>
        public bool RollupProgress { get => false; }

        /// <summary>
        /// Always 0
        /// </summary>
        public int GetNextProgressInterval(bool isLastInterval = false)
        {
            // Returns 0 whether or not isLastInterval is set, so progress built from these
            // intervals stays at 0.
            return 0;
        }

        /// <summary>
        /// Does nothing. Always false.
        /// </summary>
        public bool UpdateStatusInfo(object info, bool notify = true)
        {
            // Always false, whatever notify is; info is ignored.
            return false;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void ReportDownloadProgress(long bytesReceived, long totalBytes)
        {
        }
    }
}
