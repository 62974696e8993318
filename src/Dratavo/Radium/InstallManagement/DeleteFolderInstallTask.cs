/*
 * Deletes a folder tree as an install task by first removing each file outside linked
 * subdirectories one by one, which allows cancellation and progress reporting, then removing the
 * folder itself recursively. Status updates are throttled so that at most about the requested
 * number of them are sent, plus one for the last file. Errors on single files can be ignored or
 * turned into an exception that names the file.
 */
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using Dratavo.Radium.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Radium.InstallManagement {

  /// <summary>
  /// Deletes a folder as an install task, providing status and progress reporting.
  /// </summary>
  public class DeleteFolderInstallTask : BaseInstallTask {

    #region Fields

    private readonly DirectoryInfo _folder;
    private readonly bool _ignoreCancellation;
    private readonly string _statusMessageFormat;
    private readonly bool _ignoreExceptions;
    private readonly int _reportFileMaximumIntervals;

    #endregion Fields

    #region Constructor

    //Note: statusMessageFormat should contain two format specifiers with no format information, e.g.: "Deleting file {0} of {1}"
    private DeleteFolderInstallTask(IInstallTask rootInstallTask, DirectoryInfo folder, string statusMessageFormat,
      bool ignoreCancellation, ProgressReportType? reportsStatus, bool ignoreExceptions, int reportFileMaximumIntervals) : base(rootInstallTask, null, reportsStatus) {
      _folder = folder;
      _ignoreCancellation = ignoreCancellation;
      _statusMessageFormat = statusMessageFormat ?? "Deleting file {0} of {1}";
      _ignoreExceptions = ignoreExceptions;
      _reportFileMaximumIntervals = reportFileMaximumIntervals;
    }

    #endregion Constructor

    /// <summary>
    /// The default of 20 status intervals applies only to direct callers;
    /// BaseInstallTask.DeleteFolderAsync passes its own default of 100.
    /// </summary>
    public static DeleteFolderInstallTask Create(IInstallTask rootInstallTask, DirectoryInfo folder, string statusMessageFormat, bool ignoreCancellation,
      ProgressReportType? reportsStatus = null, bool ignoreExceptions = false, int reportFileInterval = 20)
      => new DeleteFolderInstallTask(rootInstallTask, folder, statusMessageFormat, ignoreCancellation, reportsStatus, ignoreExceptions, reportFileInterval);

    protected override Task<object> OnRunAsync() {
      // A folder that does not exist completes at once with a null result.
      if (!_folder.Exists) return Task.FromResult<object>(null);

      DeleteFilesAndFolder();

      // Refresh makes _folder.Exists reflect the deletion for later readers of this DirectoryInfo.
      _folder.Refresh();

      return Task.FromResult<object>(null);
    }

    private void DeleteFilesAndFolder() {
      var filesOutsideLinks = GetFilesOutsideLinks(_folder);
      var fileCount = filesOutsideLinks.Count;
      var counter = 0;
      // With 250 files and 100 intervals, 2.5 rounds away from zero to 3, so status is sent at
      // files 3, 6, ..., 249 and then at 250. With no files, the interval stays 1 and the loop is
      // skipped.
      var statusInterval = _reportFileMaximumIntervals < fileCount
        ? Convert.ToInt32(Math.Round((double)fileCount / _reportFileMaximumIntervals, MidpointRounding.AwayFromZero))
        : 1; //When the file interval is less than the max intervals then default to 1 interval

      foreach (var fileInfo in filesOutsideLinks) {
        try {
          if (!_ignoreCancellation) CheckCancellation();

          //Set status every statusInterval or if it is the last file in the series
          if (++counter % statusInterval == 0 || counter == fileCount) {
            // For file 3 of 250, this gives 1.2, which is truncated to 1 percent.
            var statusUpdate = ((double)counter / fileCount) * 100;

            var status = _statusMessageFormat.FormatWith(counter, fileCount);
            SetProgressStatus(status, status, (int)statusUpdate, new { TotalCount = fileCount, CurrentCount = counter });
          }

          //Attempt to clear out read-only attribute
          try {
            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
              File.SetAttributes(fileInfo.FullName, FileAttributes.Normal);
            }
          } catch (Exception ex) {
            Logger.Error(ex, "Error attempting to clear read only attribute on file: " + fileInfo.FullName);
          }

          fileInfo.Delete();
        } catch (Exception ex) {
          if (!_ignoreExceptions) {
            if (fileInfo == null) throw;
            throw new Exception("Unable to delete file: '" + fileInfo.FullName + "', " + ex.Message, ex);
          }
        }
      }

      // The recursive delete removes anything the loop left behind, including ignored failures and
      // the link subdirectories it did not walk.
      Retry.Do(() => _folder.Delete(true), TimeSpan.FromSeconds(2),
        "DeleteFolderInstallTask.Run -> _folder.Delete"); //Just attempt to delete the folder at the end... can be locked by something else for some reason. 

    }

    /// <summary>
    /// Uses a stack for a depth-first walk, so deep trees need no recursion. Subdirectories that
    /// FileUtility.IsLink reports as links are not entered, so files reached through them are never
    /// deleted one by one.
    /// </summary>
    private static List<FileInfo> GetFilesOutsideLinks(DirectoryInfo folder) {
      var files = new List<FileInfo>();
      var directoryStack = new Stack<DirectoryInfo>();

      directoryStack.Push(folder);

      while (directoryStack.Count > 0) {
        var directoryInfo = directoryStack.Pop();

        files.AddRange(directoryInfo.GetFiles());

        foreach (var subDirectoryInfo in directoryInfo.GetDirectories()) {
          if (FileUtility.IsLink(subDirectoryInfo)) continue;
          directoryStack.Push(subDirectoryInfo);
        }
      }

      return files;
    }
  }
}
