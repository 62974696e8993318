/*
 * Refreshes a remote JSON-backed database. Run asks the parent database for the remote cache
 * timestamp and returns null without downloading unless the load is forced or the cache has
 * expired. Otherwise it builds a relative feed URL carrying that timestamp. FeedUpdateRequest then
 * tries each host in ServiceConstants.OrderedHosts, downloading into one temp file and reading it
 * as plain or bzip2-compressed JSON, chosen by the file extension. The first host that succeeds
 * becomes the preferred static host, and Run returns the deserialized collection.
 */
namespace Dratavo.Radium.InstallManagement
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Dratavo.Common;
    using Dratavo.Logging;
    using Dratavo.Radium.Models;
    using Dratavo.Radium.Networking;
    using ICSharpCode.SharpZipLib.BZip2;
    using Newtonsoft.Json;

    public class UpdateRemoteDatabaseTask<TCollection> : BaseInstallTask where TCollection : class
    {
        /// <summary>
        /// Supplies the remote timestamp, the expiry check and the relative feed URL.
        /// </summary>
        private readonly BaseJsonRemoteDatabase<TCollection> _parent;
        private readonly bool _forceLoad;
        protected readonly LogCategory Logger;
        private long _remoteTimestamp;

        private TCollection LoadFromUrl(Uri url, string tmpFile)
        {
            // LocalPath leaves out the query, so a feed such as list.z?timestamp=42 still ends in
            // .z; any name not ending in .json or .z is rejected.
            string filename = Path.GetFileName(url.LocalPath);
            if (filename.EndsWith(".json"))
            {
                return DeserializeJson(tmpFile);    
            }
            
            if (filename.EndsWith(".z"))
            {
                return DeserializeCompressedJson(tmpFile);
            }

            throw new Exception("Unknown file type: " + url);
        }

        protected TCollection DeserializeJson(string tmpFile)
        {
            SetStatus(Localization.L.Status_Extracting, Localization.L.Status_Extracting);

            using (var streamReader = new StreamReader(tmpFile))
            {
                var jsonSerializer = new JsonSerializer();
                return (TCollection)jsonSerializer.Deserialize(streamReader, typeof(TCollection));
            }
        }

        protected TCollection DeserializeCompressedJson(string tmpFile)
        {
            var tmpFileInfo = new FileInfo(tmpFile);

            SetStatus(Localization.L.Status_Loading, Localization.L.Status_Loading);

            using (var fileStream = new FileStream(tmpFile, FileMode.Open))
            using (var progressStream = new ProgressStream(fileStream, tmpFileInfo.Length))
            {
                // The handler is attached only when the task reports numeric progress. The
                // progress stream wraps the compressed file together with its length, so progress
                // follows the bytes read from disk while BZip2 decompresses them.
                if (ReportsNumericProgress)
                {
                    progressStream.Progress += (sender, args) =>
                    {
                        Progress = args.Value;
                    };
                }

                using (var bzip2InputStream = new BZip2InputStream(progressStream))
                using (var streamReader = new StreamReader(bzip2InputStream))
                {
                    var jsonSerializer = new JsonSerializer();
                    return (TCollection)jsonSerializer.Deserialize(streamReader, typeof(TCollection));
                }
            }
        }

        private TCollection FeedUpdateRequest(Uri feedUrl)
        {
            // Thrown as is if OrderedHosts is empty; otherwise each failing host replaces it, so
            // the caller sees the last host's error.
            var lastError = new Exception("no servers available");
            string tmpFile = Utility.GetNextTempfile("list-download");
            foreach (var baseUrl in ServiceConstants.OrderedHosts)
            {
                var hostUrl = new Uri(baseUrl, feedUrl);

                try
                {
                    Logger.Info("Downloading updated database from " + hostUrl, null);

                    SetStatus(Localization.L.Status_Downloading, Localization.L.Status_Downloading);
                    Download(hostUrl, tmpFile, null, InstallTaskReportsStatusType.None, 2, 1);

                    if (!File.Exists(tmpFile))
                    {
                        throw new Exception("Downloaded file does not exists: " + hostUrl + " -> " + tmpFile);
                    }

                    Logger.Info("Loading updated list from " + hostUrl, null);
                    var items = LoadFromUrl(hostUrl, tmpFile);

                    // Reached only after a complete download and deserialize, so a host becomes
                    // preferred only when it delivered a usable list.
                    ServiceConstants.UpdatePreferredStaticHost(baseUrl);

                    return items;
                }
                catch (Exception hostError)
                {
                    lastError = hostError;
                }
                finally
                {
                    // Runs after every attempt, including a successful one. The same temp file
                    // name is reused for each host, so deleting it stops a stale file from passing
                    // the next host's existence check. A failed delete is only logged.
                    try
                    {
                        if (File.Exists(tmpFile))
                        {
                            File.Delete(tmpFile);
                        }
                    }
                    catch (Exception deleteError)
                    {
                        Logger.Error(deleteError, "Could not delete temporary file", null);
                    }
                }
            }

            throw lastError;
        }

        public override object Run()
        {
            _remoteTimestamp = _parent.GetRemoteCacheTimestamp();
            if (!_forceLoad && !_parent.IsCacheExpired(_remoteTimestamp))
            {
                Logger.Debug("No need to download updated database.  It has not been updated", null);
                return null;
            }

            var feedUrl = new Uri(_parent.RelativeFeedUrl + "?timestamp=" + _remoteTimestamp, UriKind.Relative);

            Stopwatch sw = Stopwatch.StartNew();

            Logger.Info("Downloading updated database from ", new ImmutableLogVariables<string>(feedUrl.ToString()));
            var items = FeedUpdateRequest(feedUrl);

            sw.Stop();

            Logger.Info("Update downloaded in " + sw.ElapsedMilliseconds.ToString("0.000") + " ms" + ")", new ImmutableLogVariables<string>(feedUrl.ToString()));

            // Pads Run to at least 500 ms: a 120 ms download sleeps 380 ms, while one taking over
            // 500 ms does not sleep.
            int remainingTime = 500 - (int)sw.ElapsedMilliseconds;
            if (remainingTime > 0)
            {
                Thread.Sleep(remainingTime);
            }

            return items;
        }
    }
}
