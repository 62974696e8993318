/*
 * Copies a folder tree into a destination for an install. It first recreates every source
 * subfolder, then copies each file that is not excluded, reporting progress and status at spaced
 * file counts. OnRunAsync does all the work synchronously and returns an already-completed task
 * whose result is the set of paths it created. Progress is either a plain percentage or, when the
 * token rolls progress up, mapped into a span captured at the start of the run.
 */
using Dratavo.Domain;
using Dratavo.Domain.Operation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.InstallManagement
{
	public class FolderCopyInstallTask : BaseInstallTask
	{
		private readonly DirectoryInfo _source;

		private readonly DirectoryInfo _destination;

		private readonly bool _overwrite;
		private readonly bool _ignoreCancellation;
		private readonly bool _updateStatusMessage;
		private readonly string _statusMessageFormat;
		/// <summary>
		/// Upper bound on how many progress reports the file loop makes; runs with fewer files than
		/// this report on every file.
		/// </summary>
		private readonly int _reportFileMaximumIntervals;
		private readonly IEnumerable<string> _excludedFiles;

		/// <summary>
		/// Set at the start of each run: the progress value to build on and the width of the span
		/// this copy fills when progress rolls up.
		/// </summary>
		private int _rollupInterval;
		private int _rollupStartValue;
		private bool _isLastInterval;

		private FolderCopyInstallTask(
			IInstallTask parentInstallTask,
			DirectoryInfo source,
			DirectoryInfo destination,
			string statusMessageFormat,
			bool overwrite,
			bool ignoreCancellation,
			bool updateStatusMessage,
			ProgressReportType? reportsStatus,
			int reportFileMaximumIntervals,
			IEnumerable<string> excludedFiles = null,
			bool isLastInterval = false)
			: base(
				parentTask: parentInstallTask,
				reportsStatus: reportsStatus)
		{
			this._source = source;
			this._destination = destination;

			this._overwrite = overwrite;
			this._ignoreCancellation = ignoreCancellation;
			this._updateStatusMessage = updateStatusMessage;
			this._statusMessageFormat = statusMessageFormat ?? "Copying file {0} of {1}";
			this._reportFileMaximumIntervals = reportFileMaximumIntervals;
			this._excludedFiles = excludedFiles;
			this._isLastInterval = isLastInterval;

		}
		public static FolderCopyInstallTask Create(IInstallTask rootInstallTask, DirectoryInfo source, DirectoryInfo destination, string statusMessageFormat, bool overwrite, bool ignoreCancellation, bool updateStatusMessage, ProgressReportType? reportsStatus = null, 
			int reportFileMaximumIntervals = 20, IEnumerable<string> excludedFiles = null, bool isLastInterval = false)
		{
			return new FolderCopyInstallTask(rootInstallTask, source, destination, statusMessageFormat, overwrite, ignoreCancellation, updateStatusMessage, 
				reportsStatus, reportFileMaximumIntervals, excludedFiles, isLastInterval);
		}

		protected override Task<object> OnRunAsync()
		{
			_rollupStartValue = Token.Progress;
			_rollupInterval = Token.GetNextProgressInterval(_isLastInterval);

			var sourceDirectories = _source.GetDirectories("*", SearchOption.AllDirectories);
			var sourceFiles = _source.GetFiles("*", SearchOption.AllDirectories);

			// Exclusions are matched case-insensitively against the slash-separated path relative
			// to the source, such as "sub/a.txt". Only files are filtered, so folders holding only
			// excluded files are still created.
			if (this._excludedFiles != null && this._excludedFiles.Any())
			{
				HashSet<string> excludedFilesSet = new HashSet<string>(this._excludedFiles, StringComparer.OrdinalIgnoreCase);
				sourceFiles = sourceFiles.Where(file => !excludedFilesSet.Contains(GetRelativePathForExclusion(file))).ToArray();
			}

			// Collects created destination folders; the file loop also adds each copied file's
			// path, so the returned set holds both.
			var directoriesCreated = new HashSet<string>();
			var fileCount = sourceFiles.Length;

			if (!_destination.Exists)
			{
				_destination.Create();
			}

			foreach (var directory in sourceDirectories)
			{
				if (!_ignoreCancellation)
				{
					CheckCancellation();
				}

				// Strip the source prefix and any leading separator to get the relative path, e.g.
				// source C:\a and folder C:\a\b\c give b\c.
				var name = directory.FullName.Substring(_source.FullName.Length);

				if (name.StartsWith(Path.DirectorySeparatorChar.ToString()))
				{
					name = name.Substring(1);
				}

				var dst = Path.Combine(_destination.FullName, name).PatchForLongPathSupport();

				if (!Directory.Exists(dst))
				{
					Directory.CreateDirectory(dst);
					directoriesCreated.Add(dst);
				}
			}

			var i = 0;
			// Report progress for every file up to X files, otherwise at X evenly spaced intervals
			var fileReportInterval = _reportFileMaximumIntervals < fileCount ? Convert.ToInt32(Math.Round((double)fileCount / _reportFileMaximumIntervals, MidpointRounding.AwayFromZero)) : 1;
			// With the default of 20: 100 files give an interval of 5; 50 files give 2.5, rounded
			// away from zero to 3, so reports come at 3, 6, ... 48 and at the last file, 50; 10
			// files report every file.
			foreach (var file in sourceFiles)
			{
				if (!_ignoreCancellation)
				{
					CheckCancellation();
				}

				i++;

				// Progress is reported before the file is copied, so the final report comes just
				// before the last copy.
				if ((i % fileReportInterval == 0) || (i == fileCount))
				{
					var percentage = (int)(((double)i / (double)fileCount) * 100);
					var progress = 0;

					if (Token.RollupProgress)
					{
						// E.g. start 40, span 20, 30% done: 40 + 20*30/100 = 46, with integer
						// division truncating.
						progress = _rollupStartValue + ((_rollupInterval * percentage) / 100);
					}
					else
					{
						progress = percentage;
					}

					if (_updateStatusMessage)
					{
						var message = _statusMessageFormat.FormatWith(i, fileCount);
						SetProgressStatus(message, message, progress, new { Total = fileCount, Current = i });
					}

					if (ReportsNumericProgress)
					{
						Progress = progress;
					}
				}

				var name = file.FullName.Substring(_source.FullName.Length);

				if (name.StartsWith(Path.DirectorySeparatorChar.ToString()))
				{
					name = name.Substring(1);
				}

				var dst = Path.Combine(_destination.FullName, name).PatchForLongPathSupport();
				var dstDir = Path.GetDirectoryName(dst);

				if (!Directory.Exists(dstDir))
				{
					Directory.CreateDirectory(dstDir);
					directoriesCreated.Add(dstDir);
				}

				// Records that the hidden flag was cleared on an existing target so the catch path
				// can restore it; after a successful copy it is not reapplied.
				bool hiddenFixNeeded = false;

				try
				{
					// If a file is hidden, we must unhide it before we can overwrite it
					if (_overwrite && File.Exists(dst))
					{
						FileAttributes attributes = File.GetAttributes(dst);

						if (attributes.HasFlag(FileAttributes.Hidden))
						{
							File.SetAttributes(dst, attributes & ~FileAttributes.Hidden);
							hiddenFixNeeded = true;
						}
					}

					file.CopyTo(dst, _overwrite);
					directoriesCreated.Add(dst);
				}
				catch (Exception ex)
				{
					// If we are copying a hidden file, we must apply hidden attribute to keep the file hidden (if it worked)
					if (hiddenFixNeeded && File.Exists(dst))
					{
						try
						{
							File.SetAttributes(dst, File.GetAttributes(dst) | FileAttributes.Hidden);
						}
						catch
						{
							// Unable to reset hidden status
						}
					}

					// Logs only the root folders, then rethrows, so one failed file ends the whole
					// task while files copied before it stay in place.
					Logger.Error(ex, "Failed to copy file!", new { source = _source.FullName, destination = _destination.FullName });
					throw;
				}
			}

			return Task.FromResult((object)directoriesCreated);
		}
		/// <summary>
		/// Builds the key compared against the exclusion list: the path below the source, with
		/// every separator turned into '/'.
		/// </summary>
		string GetRelativePathForExclusion(FileInfo file)
		{
			string exclusion = file.FullName.Substring(_source.FullName.Length);

			// remove first leading / if exist.
			if (exclusion.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				exclusion = exclusion.Substring(1);
			}

			return exclusion.Replace(Path.DirectorySeparatorChar, '/');
		}
	}
}
