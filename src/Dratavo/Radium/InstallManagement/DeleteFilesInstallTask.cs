/*
 * Deletes the given files one at a time inside the install task pipeline, reporting status and
 * progress through the root task's token. OnRunAsync walks the array in order, checking
 * cancellation before each file unless told not to, then updates status and progress and awaits
 * DeleteFileAsync. Deletion retries on IO and access errors and ends in an
 * InstallTaskFailedException, which BaseInstallTask.RunImmediatelyAsync records as an Error
 * completion. An empty array deletes nothing and completes with a null result.
 */
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.InstallManagement {
  /// <summary>
  /// Deletes a set of files as an install task with status and progress reporting.
  /// </summary>
  public class DeleteFilesInstallTask : BaseInstallTask {

    #region Properties

    public delegate DeleteFilesInstallTask Factory(
      IInstallTask parentInstallTask,
      FileInfo[] files,
      string singleStatusMessageFormat = null,
      string multipleStatusMessageFormat = null,
      bool ignoreCancellation = false,
      ProgressReportType? reportsStatus = null);

    /// <summary>
    /// Three attempts with 500 ms between them, and no wait after the last, make a locked file cost
    /// about one second before the task fails.
    /// </summary>
    private const int DeleteRetryCount = 3;
    private static readonly TimeSpan DeleteRetryInterval = TimeSpan.FromMilliseconds(500);

    private readonly FileInfo[] _files;
    private readonly bool _ignoreCancellation;
    private readonly string _singleStatusMessageFormat;
    private readonly string _multipleStatusMessageFormat;

    #endregion

    #region Constructor

    public DeleteFilesInstallTask(IInstallTask parentInstallTask,
                                  FileInfo[] files,
                                  string singleStatusMessageFormat,
                                  string multipleStatusMessageFormat,
                                  bool ignoreCancellation,
                                  ProgressReportType? reportsStatus) : base(parentInstallTask, null, reportsStatus) {
      _files = files;
      _ignoreCancellation = ignoreCancellation;
      // Single-file formats get one argument, the file name; multiple-file formats get the counter
      // and the total.
      _singleStatusMessageFormat = singleStatusMessageFormat ?? "Deleting file {0}";
      _multipleStatusMessageFormat = multipleStatusMessageFormat ?? "Deleting file {0} of {1}";
    }

    #endregion Constructor

    /// <summary>
    /// The message style is chosen by the array length, so a one-element array always shows the
    /// file name instead of "1 of 1".
    /// </summary>
    private void UpdateStatus(int counter, int total, string fileName) {
      if (_files.Length > 1) {
        SetProgressStatus(
          _multipleStatusMessageFormat.FormatWith(counter, total),
          "Getting files...",
          0, //Progress
          new { TotalCount = total, CurrentCount = counter });
      } else {
        SetProgressStatus(
          _singleStatusMessageFormat.FormatWith(fileName),
          "Getting file...",
          0, //Progress
          new { TotalCount = total, CurrentCount = counter });
      }
    }

    protected override async Task<object> OnRunAsync() {
      var totalFileCount = _files.Length;
      var counter = 0;

      foreach (var fileInfo in _files) {
        if (!_ignoreCancellation) CheckCancellation();

        UpdateStatus(++counter, totalFileCount, fileInfo.Name);

        // The percent is taken after the increment, so the first of four files reports 25 before
        // it is deleted and the last reports 100. A single file leaves progress at the 0 that
        // UpdateStatus just set.
        if (totalFileCount > 1) {
          Progress = (int)((counter / (double)totalFileCount) * 100);
        }

        await DeleteFileAsync(fileInfo);
      }

      return null;
    }

    private async Task DeleteFileAsync(FileInfo fileInfo) {
      // Refresh re-reads the file from disk, so a file removed since the array was built is
      // skipped quietly.
      fileInfo.Refresh();
      if (!fileInfo.Exists) return;

      //Attempt to clear out read-only attribute from the file
      try {
        Common.IO.FileEx.RemoveFileReadonlyAttribute(fileInfo.FullName);
      } catch (Exception ex) {
        // A failure here is only logged; the delete below is still attempted.
        Logger.Error(ex, "Error attempting to clear read only attribute on file: " + fileInfo.FullName);
      }

      Exception lastException = null;

      for (var attempt = 1; attempt <= DeleteRetryCount; attempt++) {
        try {
          fileInfo.Delete();
          return;
        } catch (FileNotFoundException) {
          return;
        } catch (DirectoryNotFoundException) {
          return;
        } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
          lastException = ex;
          Logger.Warn(
            $"Attempt #{attempt} of {DeleteRetryCount} to delete '{fileInfo.FullName}' failed: {ex.Message}");

          if (attempt < DeleteRetryCount) {
            await Task.Delay(DeleteRetryInterval);
          }
        }
      }

      // The message is chosen from the type of the last failure, so mixed errors report whichever
      // came third.
      var errorMessage = lastException is IOException
        ? "The file is in use by another application. Please close any program that may be using it and try again."
        : "Access to the file was denied. Make sure it is not read-only or restricted by another application, then try again.";

      Logger.Error(lastException, "Unable to delete file: " + fileInfo.FullName);
      throw new InstallTaskFailedException(lastException, ModpackInstallCode.FilesWereLocked,
        "Cannot delete '" + fileInfo.FullName + "'. " + errorMessage);
    }

  }
}
