/*
 * Repairs folder permissions by running the Windows ACL tool on a BackgroundWorker.
 * DoFixPermissions stores the path in a field and starts the worker, unless the worker is busy or
 * disposed. The DoWork handler runs icacls, or cacls below major version 6, in a hidden window and
 * waits up to five minutes. The completion handler then logs and raises RunWorkerCompleted. The
 * tool name and argument format are fixed once, when the type is initialized.
 */
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Logging;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// An object that handles the Repair Discretionary Access Control List worker tasks.
    /// </summary>
    public sealed class DiscretionaryAccessControlWorker : IDisposable
    {
        private readonly BackgroundWorker _aclWorker;
        private string _currentRepairDirectoryPath;

        private static readonly string AclFilename = Environment.OSVersion.Version.Major >= 6 ? "icacls" : "cacls";
        /// <summary>
        /// Initialized after AclFilename. Below major version 6, type initialization itself writes
        /// Yes.txt to the temp path.
        /// </summary>
        private static readonly string AclArgumentsFormat = GetAclArgumentsFormat();

        public bool IsDisposed { get; set; }
        public bool IsBusy { get { return _aclWorker.IsBusy; } }

        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public DiscretionaryAccessControlWorker()
        {
            _aclWorker = new BackgroundWorker();
            _aclWorker.DoWork += AclWorker_DoWork;
            _aclWorker.RunWorkerCompleted += AclWorker_RunWorkerCompleted;
        }

        public void DoFixPermissions(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentNullException("folderPath");
            }

            // A call while busy or after Dispose is dropped silently, and the stored path is left
            // unchanged.
            if (IsDisposed || _aclWorker.IsBusy)
            {
                return;
            }

            _currentRepairDirectoryPath = folderPath;
            _aclWorker.RunWorkerAsync();
        }

        private void AclWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_currentRepairDirectoryPath))
                {
                    Logger.Error("Could not repair permissions.  The path was null or empty.");
                }

                Logger.Info(string.Format("Attempting to repair directory permissions at path '{0}'.", _currentRepairDirectoryPath));

                ResetWindowsFolderPermissions(_currentRepairDirectoryPath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private static void ResetWindowsFolderPermissions(string folderPath)
        {
            // Trims a trailing backslash so that, inside the quoted argument, it does not sit
            // before the closing quote, where Windows argument parsing reads it as an escaped
            // quote.
            if (folderPath.EndsWith(@"\"))
            {
                folderPath = folderPath.Substring(0, folderPath.Length - 1);
            }

            Process fixPermissionsProcess = new Process();
            // The runas verb below is honoured only when shell execution is on.
            fixPermissionsProcess.StartInfo.UseShellExecute = true;
            fixPermissionsProcess.StartInfo.FileName = AclFilename;
            fixPermissionsProcess.StartInfo.Arguments = AclArgumentsFormat.FormatWith(folderPath);
            fixPermissionsProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            //Vista and up can run this process as admin to give us more power
            if (Environment.OSVersion.Version.Major >= 6)
            {
                fixPermissionsProcess.StartInfo.Verb = "runas";
            }

            fixPermissionsProcess.Start();
            // Returns on exit or after 300,000 ms, whichever comes first; the exit code is not
            // read.
            fixPermissionsProcess.WaitForExit((int)TimeSpan.FromMinutes(5).TotalMilliseconds);
        }

        private static string GetAclArgumentsFormat()
        {
            if (Environment.OSVersion.Version.Major >= 6)
            {
                // Grants Users full control with object and container inheritance. /T recurses
                // into subfolders, /C continues past errors and /inheritance:e enables
                // inheritance.
                return @"""{0}"" /grant BUILTIN\Users:(OI)(CI)F /T /C /inheritance:e";
            }

            string yesTextFilePath = Path.Combine(Utility.TempPath, "Yes.txt");

            if (!File.Exists(yesTextFilePath))
            {
                //For some older OSes, won't work via INPUTSTARTINFO, and will work via the < x.txt syntax below
                //No way to send in Y key file each time, so create once on an as needed basis, never delete
                using (StreamWriter yesFileWriter = new StreamWriter(yesTextFilePath))
                {
                    yesFileWriter.Write("y"); //No carriage return to avoid going to next line
                    yesFileWriter.Close();
                }
            }

            // /E edits the existing list instead of replacing it, and Yes.txt is fed in to answer
            // cacls' confirmation prompt.
            return @"""{0}"" /T /G BUILTIN\Users:F /E < """ + yesTextFilePath + @"""";
        }

        private void AclWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Logger.Info(string.Format("Finished attempt at repairing permissions at path '{0}'.", _currentRepairDirectoryPath));
                RaiseRunWorkerCompleted(e);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Copies the delegate first, so a handler removed between the null check and the call
        /// cannot leave it null.
        /// </summary>
        private void RaiseRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            RunWorkerCompletedEventHandler handler = RunWorkerCompleted;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// A repeated call returns immediately, and after the first call DoFixPermissions ignores
        /// new work.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            _aclWorker.Dispose();
        }
    }
}
