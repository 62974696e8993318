/*
 * Uploads one named crash log of a Minecraft instance to a server. OnRunAsync runs three steps in
 * order: FetchLog finds the log file, DoZip packs it alone into a temporary zip, and DoUpload
 * sends the zip as an HTTP PUT to the upload URL. Each step reports its failure as an
 * InstallTaskFailedException.
 */
using System;
using Dratavo.Radium.InstallManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Domain.Operation;
using ICSharpCode.SharpZipLib.Zip;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftSubmitCrashlogTask : BaseInstallTask
    {
        private readonly MinecraftGameInstance _instance;
        private readonly string _filename;
        private readonly string _reporter;
        private readonly string _message;
        private readonly Uri _uploadUri;

        /// <summary>
        /// Set during OnRunAsync; DoZip reads the log that FetchLog found, and DoUpload reads the
        /// zip that DoZip wrote.
        /// </summary>
        private FileInfo _log;
        private FileInfo _payloadZip;

        /// <summary>
        /// A null message becomes an empty string, and an invalid upload URL makes new Uri throw
        /// here, before the task runs.
        /// </summary>
        public MinecraftSubmitCrashlogTask(IInstallTask root, MinecraftGameInstance instance, string filename, string reporter, string message, string uploadUrl, ProgressReportType reportsStatus = ProgressReportType.None)
            : base(root, null, reportsStatus)
        {
            _instance = instance;
            _filename = filename;
            _reporter = reporter;
            _message = (message != null) ? message : "";
            _uploadUri = new Uri(uploadUrl);
        }

        protected override Task<object> OnRunAsync()
        {
            if (_instance == null)
                throw new InstallTaskFailedException(String.Format("MinecraftSubmitCrashlogTask Failed: Instance '{0}' does not exist", _instance), null);

            _log = FetchLog();
            DoZip();
            DoUpload();

            return Task.FromResult((object)null);
        }

        private FileInfo FetchLog()
        {
            // The log is matched by exact file name, and the first match is used.
            var logfile = _instance.GetCrashlogCollection().Where(i => i.Name == _filename).FirstOrDefault();

            if (logfile == null || !logfile.Exists)
                throw new InstallTaskFailedException("MinecraftSubmitCrashlogTask Failed: Log '" + _filename + "' does not exist", null);

            return logfile;
        }

        private void DoZip()
        {
            // The path is stored in the field before the try, so the error message can name it.
            _payloadZip = new FileInfo(Path.Combine(global::Dratavo.Common.IO.Utility.TempPath, global::Dratavo.Common.IO.Utility.UniqueNumber + ".zip"));

            try
            {
                using (var zip = ZipFile.Create(_payloadZip.FullName))
                {
                    zip.BeginUpdate();
                    // The entry is stored under the log's file name only, without its directory.
                    zip.Add(_log.FullName, _log.Name);
                    zip.CommitUpdate();
                    zip.Close();
                }
            }
            catch (Exception e)
            {
                throw new InstallTaskFailedException(e, null, string.Format("MinecraftSubmitCrashlogTask Failed: Could not create temporary .zip at '{0}'", _payloadZip));
            }
        }

        private void DoUpload()
        {
            if (!_payloadZip.Exists)
                throw new InstallTaskFailedException(String.Format("MinecraftSubmitCrashlogTask Failed: Could not find temporary .zip at '{0}'", _payloadZip), null);

            var request = WebRequest.Create(_uploadUri) as HttpWebRequest;

            request.Timeout = 10 * 1000; // 10 seconds
            request.Proxy = null; // bypass system proxies
            request.Method = "PUT";

            using (var req = request.GetRequestStream())
            {
                // Copies the zip into the request body in 8000-byte chunks, so the whole file is
                // never held in memory at once.
                var buffer = new byte[8 * 1000];

                using (var file = _payloadZip.OpenRead())
                {
                    int count = 0;
                    while ((count = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        req.Write(buffer, 0, count);
                    }
                }
            }

            try
            {
                // GetResponse throws a WebException for an error HTTP status as well as for
                // network failures, and either one fails the task.
                request.GetResponse();
            }
            catch (WebException e)
            {
                throw new InstallTaskFailedException(e, null, "MinecraftSubmitCrashlogTask: WebException when submitting to server: " + e.Message);
            }
        }
    }
}
