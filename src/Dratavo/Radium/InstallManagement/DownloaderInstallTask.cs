/*
 * Downloads one file from a URI to a local path as an install task and reports progress as it
 * goes. Run records the token's progress window, checks for cancellation, then calls Download,
 * which starts an asynchronous WebClient download and blocks on a ManualResetEvent until the
 * completion callback fires. The callback and the progress handler share local flags and the
 * instance rollup fields. A failed attempt retries recursively, a cancelled one throws
 * InstallTaskCancelledException, and a stalled one throws after the wait times out.
 */
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Addons;
using Dratavo.Radium.Networking;
using System;
using System.Net;
using System.Threading;
using System.IO;
using Dratavo.Radium.DesktopService.Common;

namespace Dratavo.Radium.InstallManagement
{
    public class DownloaderInstallTask : BaseInstallTask
    {
        private readonly Uri _source;
        private readonly string _destination;
        private readonly WebHeaderCollection _customHeaders;
        private readonly int _retries;
        private readonly int _progressinterval;
        private int _rollupInterval;
        private int _rollupStartValue;

        private DownloaderInstallTask(IInstallTask parentInstallTask, Uri source, string destination, WebHeaderCollection customHeaders, int retries, InstallTaskReportsStatusType? reportsStatus, int progressInterval = 1) : base(parentInstallTask, reportsStatus)
        {
            _source = source;
            _destination = destination;
            _customHeaders = customHeaders;
            _retries = retries;
            _progressinterval = progressInterval;
        }

        public static DownloaderInstallTask Create(IInstallTask rootInstallTask, Uri source, string destination, WebHeaderCollection customHeaders = null, InstallTaskReportsStatusType? reportsStatus = null, int retries = 2, int progressInterval = 1)
        {
            return new DownloaderInstallTask(rootInstallTask, source, destination, customHeaders, retries, reportsStatus, progressInterval);
        }

        public override object Run()
        {
            // These two values must be captured before the download starts, because the progress
            // handler scales percentages into this slice of the overall progress.
            _rollupInterval = Token.GetNextProgressInterval();
            _rollupStartValue = Token.Progress;
            CheckCancellation();

            Download();

            return null;
        }

        private void Download(int currentAttempt = 0)
        {
            // Attempts are counted from 1. With the default _retries of 2, a second failure gives
            // 2 < 2, which is false, so _retries is the total number of attempts, not the number
            // of extra ones.
            currentAttempt++;

            Logger.Info("Downloading: " + _source + " to " + _destination);

            var directory = Path.GetDirectoryName(_destination);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The async completion callback signals this event so the calling thread can block
            // until the download finishes.
            var waitHandler = new ManualResetEvent(false);

            var success = false;
            var cancelled = false;
            Exception error = null;

            using (var client = new WebClientWithTimeout(GetDownloadTimeout()))
            {
                client.Headers = _customHeaders;

                client.DownloadProgressChanged += (sender, args) =>
                {
                    // The progress filter passes only percentages that are a multiple of
                    // _progressinterval. With an interval of 5, it passes 0, 5, 10 and so on.
                    if (ReportsNumericProgress && args.ProgressPercentage % _progressinterval == 0)
                    {
                        UpdateStatusInfo(new {FileSizeRead = args.BytesReceived, FileSize = args.TotalBytesToReceive});

                        if (Token.RollupProgress)
                        {
                            // Integer math scales the percentage into the rollup slice. With an
                            // interval of 20, a start of 40 and 50% received: 20 * 50 / 100 = 10,
                            // so Progress becomes 50.
                            int progressMade = args.ProgressPercentage > 0 ? _rollupInterval * args.ProgressPercentage / 100 : 0;
                            Progress = _rollupStartValue + progressMade;
                        }
                        else
                        {
                            Progress = args.ProgressPercentage;
                        }
                    }
                };

                // When the token is cancelled, the async download is aborted, and the completion
                // callback then reports Cancelled.
                Token.RegisterCancellation(client.CancelAsync);

                client.DownloadFileCompleted += (sender, args) =>
                {
                    cancelled = args.Cancelled;
                    success = !args.Cancelled && args.Error == null;
                    error = args.Error;

                    waitHandler.Set();
                };

                client.DownloadFileAsync(_source, _destination);
            }

            // The wait gets one minute more than the client's own timeout. With the default of 7
            // minutes, the client gives up at 7 and this wait gives up at 8.
            var timeout = GetDownloadTimeout(1);
            if (!waitHandler.WaitOne(timeout))
            {
                throw new Exception("Timeout attempting to download: " + _source);
            }

            if (cancelled)
            {
                throw new InstallTaskCancelledException();
            }

            if (!success)
            {
                if (currentAttempt < _retries)
                {
                    Logger.Info("Download failed. Retrying...", currentAttempt);
                    Download(currentAttempt);
                    return;
                }

                // After the last attempt, the error from the completion callback is rethrown.
                throw error;
            }
        }

        private static readonly int kDefaultDownloadTimeoutIntervalInMinutes = 7;

        /// <summary>
        /// A configured DownloadTimeoutInSecs replaces the 7-minute default rather than adding to
        /// it, and the extra minutes are added on top of whichever value applies.
        /// </summary>
        private static TimeSpan GetDownloadTimeout(int additionalTimeInMinutes = 0)
        {
            var downloadSettings = ElectronSettingsManager.Instance.GetSetting(s => s.AddonSettings);

            TimeSpan timeout = TimeSpan.FromMinutes(kDefaultDownloadTimeoutIntervalInMinutes);
            if (downloadSettings.DownloadTimeoutInSecs != null)
            {
                timeout = TimeSpan.FromSeconds(downloadSettings.DownloadTimeoutInSecs.Value);
            }

            timeout = timeout.Add(TimeSpan.FromMinutes(additionalTimeInMinutes));

            return timeout;
        }
    }
}
