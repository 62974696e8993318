/*
 * Downloads an HTTP resource to a local file by way of a sibling ".part" file, retries failed
 * attempts and reports progress into an operation context. The public DownloadAsync packs its
 * arguments and the context's progress values into a DownloadOperation. The private overload then
 * streams the response in fixed-size chunks under an idle timer that is re-armed after each chunk,
 * so a slow transfer that keeps moving is not cut off. On success the partial file is moved over
 * the destination, and on cancellation, timeout or error it is deleted. Other errors recurse with
 * a higher attempt count until the limit is reached, then they are wrapped in
 * WebClientNetworkException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Common.IO;
using Dratavo.Domain.Analytics;
using Errors = Dratavo.Domain.Analytics.Errors;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;


namespace Dratavo.TechService.IO
{
    public class FileDownloadService : IFileDownloadService
    {
        private readonly ILogger _logger;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// One client serves every download made by this instance.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Idle timeout used when the settings give no value in seconds; see GetDownloadTimeout.
        /// </summary>
        private static readonly int kDefaultDownloadTimeoutIntervalInMinutes = 7;
        /// <summary>
        /// 81920 bytes, used both as the FileStream buffer and as the size of each read.
        /// </summary>
        private const int kBufferSize = 81920;

        public FileDownloadService(
            ILogger logger,
            IAnalyticsService analyticsService,
            ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _analyticsService = analyticsService;
            _settingsRepository = settingsRepository;

            _httpClient = new HttpClient
            {
                // Idle timeouts are enforced in DownloadAsync.
                Timeout = Timeout.InfiniteTimeSpan
            };
        }

        public async Task DownloadAsync(
            Uri source,
            string destinationPath,
            IOperationContext operationContext = null,
            WebHeaderCollection customHeaders = null,
            int progressInterval = 1,
            int retries = 2,
            TimeSpan? retryBackoff = null)
        {
            // A null argument is replaced, so the code below can use CancellationToken and
            // OperationProgress without null checks.
            operationContext = operationContext ?? OperationContext.CreateNullContext();

            // The progress window and the starting Progress value are captured once here, so every
            // retry maps its percentages onto the same range.
            var downloadOperation = new DownloadOperation(
                source,
                destinationPath,
                customHeaders,
                retries,
                retryBackoff ?? TimeSpan.Zero,
                progressInterval,
                operationContext.OperationProgress.GetNextProgressInterval(false),
                operationContext.OperationProgress.Progress,
                operationContext
            );

            // A context that is already canceled stops here, before any directory or network work.
            operationContext.CancellationToken.CheckCancellation();
            await DownloadAsync(downloadOperation);
        }

        /// <summary>
        /// currentAttempt is incremented on entry, so the first call runs attempt 1. With retries =
        /// 2, attempt 1 fails and 1 &lt; 2 retries; attempt 2 fails and 2 &lt; 2 throws. Retries is
        /// therefore the total number of attempts, and 0 or 1 means a single attempt.
        /// </summary>
        private async Task DownloadAsync(DownloadOperation downloadOperation, int currentAttempt = 0)
        {
            Uri source = downloadOperation.Source;
            string destination = downloadOperation.Destination;
            IOperationContext opContext = downloadOperation.OperationContext;

            currentAttempt++;
            _logger.Info($"Downloading: {source.GetLeftPart(UriPartial.Path)} to {destination}");

            string directory = Path.GetDirectoryName(destination);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // For example "mod.zip" downloads to "mod.zip.part", and the destination is untouched
            // until the transfer completes.
            string tempPath = destination + ".part";

            // Settings are read again on every attempt.
            TimeSpan downloadTimeout = GetDownloadTimeout();
            var operationCt = opContext.CancellationToken.GetCancellationTokenObject();

            using (var timeoutCts = new CancellationTokenSource())
            {
                // Fires on either caller cancellation or idle timeout; disposed in the finally
                // below, including after a nested retry returns.
                CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(operationCt, timeoutCts.Token);
                try
                {
                    // Idle timeout for headers + first-byte; re-armed after each successful chunk read.
                    timeoutCts.CancelAfter(downloadTimeout);

                    try
                    {
                        using (HttpRequestMessage request = BuildRequest(source, downloadOperation.CustomHeaders))
                        using (HttpResponseMessage response = await _httpClient
                            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linkedCts.Token))
                        {
                            // Logged before EnsureSuccessStatusCode throws, so that error reaches
                            // the general catch and is retried like a network failure.
                            if (!response.IsSuccessStatusCode)
                            {
                                LogFailedResponse(source, response);
                            }
                            response.EnsureSuccessStatusCode();

                            // Null when the server sends no Content-Length; ReportProgress then
                            // reports a total of -1 and no percentage filtering.
                            long? contentLength = response.Content.Headers.ContentLength;

                            // FileMode.Create truncates any ".part" file left by an earlier
                            // attempt.
                            using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                            using (var fileStream = new FileStream(
                                tempPath,
                                FileMode.Create,
                                FileAccess.Write,
                                FileShare.None,
                                kBufferSize,
                                useAsync: true))
                            {
                                byte[] buffer = new byte[kBufferSize];
                                long totalBytesRead = 0;
                                int lastReportedProgress = -1;
                                int bytesRead;

                                while ((bytesRead = await responseStream
                                    .ReadAsync(buffer, 0, buffer.Length, linkedCts.Token)) > 0)
                                {
                                    // Chunk advanced — reset the idle timer.
                                    timeoutCts.CancelAfter(downloadTimeout);

                                    await fileStream.WriteAsync(buffer, 0, bytesRead, linkedCts.Token);
                                    totalBytesRead += bytesRead;

                                    // Passed by ref so repeated percentages are suppressed within
                                    // this attempt; it starts at -1 so the first 0% is still
                                    // reported.
                                    ReportProgress(downloadOperation, totalBytesRead, contentLength, ref lastReportedProgress);
                                }
                            }
                        }

                        // Runs after both streams are disposed, so the file handle is closed
                        // before the move or replace.
                        MoveIntoPlace(tempPath, destination);
                    }
                    catch (OperationCanceledException) when (operationCt.IsCancellationRequested)
                    {
                        // The operation token tells caller cancellation apart from the idle timer;
                        // a fresh exception is thrown and no retry happens.
                        TryDelete(tempPath);
                        throw new OperationCanceledException();
                    }
                    catch (OperationCanceledException)
                    {
                        // Fired by timeoutCts.CancelAfter when the idle timer elapsed — surface as a timeout.
                        TryDelete(tempPath);
                        // Timeouts are not retried: the exception thrown below leaves this handler
                        // without reaching the general catch.
                        await _analyticsService.TrySendEventAsync(
                            "cf_error_v2",
                            new ErrorAnalyticsEvent(gameId: null, errorMessage: $"{Errors.GeneralErrorType.Timeout}"));
                        throw new Exception($"Timeout attempting to download: {source.GetLeftPart(UriPartial.Path)}");
                    }
                    catch (Exception exception)
                    {
                        // The partial file is removed before the disk-full check, so it is also
                        // removed when that error is rethrown.
                        TryDelete(tempPath);
                        if (Utility.IsExceptionIsDiskFull(exception))
                        {
                            // Disk-full errors are rethrown with their original stack trace and
                            // are never retried.
                            ExceptionDispatchInfo.Capture(exception).Throw();
                        }

                        if (currentAttempt < downloadOperation.Retries)
                        {
                            _logger.Warn(exception, "Download failed. Retrying...", currentAttempt);

                            if (downloadOperation.RetryBackoff > TimeSpan.Zero)
                            {
                                // The delay observes caller cancellation, and the resulting
                                // cancellation exception leaves this handler without a retry.
                                await Task.Delay(downloadOperation.RetryBackoff, operationCt);
                            }
                            // The nested attempt builds its own timer and linked source; any
                            // exception it throws passes through here unchanged.
                            await DownloadAsync(downloadOperation, currentAttempt);
                        }
                        else
                        {
                            // The inner exception, for example the socket error beneath an
                            // HttpRequestException, is wrapped when there is one.
                            Exception thrownException = exception.InnerException ?? exception;
                            throw new WebClientNetworkException(thrownException);
                        }
                    }
                }
                finally
                {
                    linkedCts.Dispose();
                }
            }
        }

        /// <summary>
        /// A User-Agent in the custom headers is skipped, so only the configured agent is sent, and
        /// none is sent when the setting is null. The results of TryAddWithoutValidation are
        /// ignored, so a header the request collection refuses is dropped without notice.
        /// </summary>
        private HttpRequestMessage BuildRequest(Uri source, WebHeaderCollection customHeaders)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, source);
            if (customHeaders != null)
            {
                foreach (string key in customHeaders.AllKeys)
                {
                    if (string.Equals(key, "User-Agent", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    request.Headers.TryAddWithoutValidation(key, customHeaders[key]);
                }
            }

            string userAgent = _settingsRepository.AppProperties?.UserAgent;
            if (userAgent != null)
            {
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
            }

            return request;
        }

        /// <summary>
        /// Example with a total of 1000 bytes and an interval of 5: 250 received gives 25% and is
        /// reported, 260 gives 26% and is skipped. With rollup, a start of 40 and a window of 20,
        /// 50% sets Progress to 40 + 20 * 50 / 100 = 50.
        /// </summary>
        private static void ReportProgress(
            DownloadOperation downloadOperation,
            long receivedBytes,
            long? totalBytes,
            ref int lastReportedProgress)
        {
            IOperationContext opContext = downloadOperation.OperationContext;
            bool hasTotal = totalBytes.HasValue && totalBytes.Value > 0;

            // Raw byte counts are reported for every chunk, before any numeric filtering.
            opContext.ReportDownloadProgress(receivedBytes, hasTotal ? totalBytes.Value : -1);

            if (!opContext.ReportsNumericProgress)
            {
                return;
            }

            // The long multiplication avoids int overflow on large files; without a total the
            // percent stays 0 and every chunk passes the filter.
            int percent = hasTotal ? (int)(receivedBytes * 100 / totalBytes.Value) : 0;
            if (hasTotal && (percent == lastReportedProgress || percent % downloadOperation.ProgressInterval != 0))
            {
                return;
            }

            lastReportedProgress = percent;
            if (opContext.OperationProgress.RollupProgress)
            {
                int partialRollup = percent > 0 ? downloadOperation.RollupInterval * percent / 100 : 0;
                opContext.Progress = downloadOperation.RollupStartValue + partialRollup;
            }
            else
            {
                opContext.Progress = percent;
            }
        }

        /// <summary>
        /// File.Replace is used when the destination already exists, and File.Move when it does
        /// not.
        /// </summary>
        private static void MoveIntoPlace(string tempPath, string destination)
        {
            if (File.Exists(destination))
            {
                File.Replace(tempPath, destination, destinationBackupFileName: null);
            }
            else
            {
                File.Move(tempPath, destination);
            }
        }

        /// <summary>
        /// All exceptions are swallowed so that cleanup never hides the error being handled.
        /// </summary>
        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                // Best-effort cleanup.
            }
        }

        /// <summary>
        /// A DownloadTimeoutInSecs of 90 gives 1 minute 30 seconds; without a value the default of
        /// 7 minutes applies.
        /// </summary>
        private static TimeSpan GetDownloadTimeout()
        {
            ElectronSettingsManager manager = ElectronSettingsManager.Instance;
            ModSettings addonSettings = manager.GetSetting<ModSettings>((ElectronSettings s) => s.AddonSettings);

            TimeSpan result = TimeSpan.FromMinutes(kDefaultDownloadTimeoutIntervalInMinutes);
            if (addonSettings.DownloadTimeoutInSecs.HasValue)
            {
                result = TimeSpan.FromSeconds(addonSettings.DownloadTimeoutInSecs.Value);
            }

            return result;
        }

        /// <summary>
        /// Only the path part of the URL is logged, so query strings are left out. The analytics
        /// task is not awaited.
        /// </summary>
        private void LogFailedResponse(Uri source, HttpResponseMessage response)
        {
            string urlReport = source.GetLeftPart(UriPartial.Path);
            string responseLocationReport = FormatLocationForLogging(response.Headers.Location);

            // Several values of the header are joined with commas, and "(none)" is used when it is
            // absent.
            string cachingPopResponseHeader = response.Headers.TryGetValues("x-amz-cf-pop", out IEnumerable<string> popValues)
                ? string.Join(",", popValues)
                : "(none)";

            int statusCode = (int) response.StatusCode;
            _logger.Warn(
                $"Download response failed: {statusCode} {response.StatusCode} for {urlReport}. Location: {responseLocationReport}. x-amz-cf-pop: {cachingPopResponseHeader}");
            _analyticsService.TrySendEventAsync(
                "cf_error_v2",
                new FileDownloadFailedAnalyticsEvent(
                    gameId: null,
                    statusCode: statusCode,
                    location: responseLocationReport,
                    cfPop: cachingPopResponseHeader,
                    sourceUrl: urlReport
                )
            );
        }

        /// <summary>
        /// An absolute URI keeps scheme, host and path; a relative one such as "/files/a.zip?sig=x"
        /// becomes "/files/a.zip".
        /// </summary>
        public static string FormatLocationForLogging(Uri locationUri)
        {
            if (locationUri == null)
            {
                return "(none)";
            }
            if (locationUri.IsAbsoluteUri)
            {
                return locationUri.GetLeftPart(UriPartial.Path);
            }

            return locationUri.OriginalString.Split('?')[0];
        }
    }
}
