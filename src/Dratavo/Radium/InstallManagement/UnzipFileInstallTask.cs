/*
 * Extracts a zip file into a folder as an install step, retrying extraction and turning per-entry
 * callbacks into percentage progress. OnRunAsync records the token's current progress and its next
 * interval before extracting. The progress handlers then map each percentage into that slice when
 * the token rolls up progress, or report it directly otherwise.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Dratavo.Compression.Zip;
using Dratavo.Domain.Operation;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.InstallManagement
{
    public class UnzipFileInstallTask : BaseInstallTask
    {
        private readonly FileInfo _sourceFile;
        private readonly DirectoryInfo _destinationFolder;
        private readonly int _progressInterval;

        /// <summary>
        /// Set at the start of each run: the share of overall progress this task covers and the
        /// value it starts from.
        /// </summary>
        private int _rollupInterval;
        private int _rollupStartValue;

        public UnzipFileInstallTask(IInstallTask parentInstallTask, FileInfo sourceFile, DirectoryInfo destinationFolder, ProgressReportType? reportsStatus, int progressInterval = 1)
            : base(parentInstallTask, reportsStatus: reportsStatus)
        {
            _sourceFile = sourceFile;
            _destinationFolder = destinationFolder;
            _progressInterval = progressInterval;
        }

        public static UnzipFileInstallTask Create(IInstallTask rootInstallTask, FileInfo sourceFile, DirectoryInfo destinationFolder, ProgressReportType? reportsStatus = null, int progressInterval = 1)
        {
            return new UnzipFileInstallTask(rootInstallTask, sourceFile, destinationFolder, reportsStatus, progressInterval);
        }

        protected override Task<object> OnRunAsync()
        {
            _rollupStartValue = Token.Progress;
            _rollupInterval = Token.GetNextProgressInterval();

            try
            {
                // Extraction runs synchronously, pausing 3 seconds between retries; an
                // AggregateException from it is unwrapped so callers see the inner exception.
                Retry.Do(() => ZipUtils.ExtractZip(_sourceFile, _destinationFolder, OnUnzipProgress), retryInterval: TimeSpan.FromSeconds(3.0), description: "UnzipFileInstallTask.Run -> ZipUtils.ExtractZip");
            }
            catch (AggregateException ex)
            {
                // Extreme hack to optimize for exception handling in bulk unzip operations without changing the supporting code.
                throw ex.InnerException;
            }

            return Task.FromResult<object>(null);
        }

        private void OnUnzipProgress(int numExtracted, int total, bool isDirectory)
        {
            // Checked on every entry so cancellation can stop extraction midway.
            CheckCancellation();

            if (isDirectory && ReportsNumericProgress && total > 0)
            {
                // E.g. 25 of 200 entries gives 12; with a progress interval of 5 the update is
                // skipped because 12 % 5 is not 0.
                int newProgress = (int)((double)numExtracted / total * 100);

                if (newProgress % _progressInterval == 0)
                {
                    // With rollup, a start of 40 and an interval of 20, a local 50% becomes 40 +
                    // 20 * 50 / 100 = 50 overall.
                    if (Token.RollupProgress)
                        Progress = _rollupStartValue + (_rollupInterval * newProgress / 100);
                    else
                        Progress = newProgress;
                }
            }

            UpdateProgress(numExtracted, total);
        }

        private void UpdateProgress(long current, long total)
        {
            if (ReportsNumericProgress)
            {
                int newProgress = (int)((double)current / total * 100);

                if (newProgress % _progressInterval == 0)
                {
                    if (Token.RollupProgress)
                        Progress = _rollupStartValue + (_rollupInterval * newProgress / 100);
                    else
                        Progress = newProgress;
                }
            }
        }
    }
}
