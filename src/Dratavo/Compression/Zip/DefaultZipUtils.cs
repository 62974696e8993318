/*
 * Performs archive work in-process. Zip extraction tries each injected extractor in turn and stops
 * at the first success; tar.gz goes through SharpZipLib GZip and Tar streams, and 7z through
 * SharpCompressExtractor, with failures logged and sent to Sentry. Zipping a folder maps FastZip
 * events to optional caller handlers whose CancelOperation flag stops the run. Adding a folder to
 * an existing zip walks it recursively, storing each file under its '/'-separated relative path
 * and replacing any same-named entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;
using System.IO.Compression;
using Dratavo.Compression.Zip.Extract;
using Dratavo.Logging;
using Dratavo.Common.Sentry;

namespace Dratavo.Compression.Zip
{
	/// <summary>
	/// Default implementation of IZipUtils.
	/// </summary>
	class DefaultZipUtils : IZipUtils
	{
		private static readonly LogCategory _logger = new LogCategory("Zip Utils");

		private readonly ISentryService _sentryService;
		private readonly IEnumerable<IZipExtractor> _extractors;

		public delegate DefaultZipUtils Factory();

		public DefaultZipUtils(ISentryService sentryService, IEnumerable<IZipExtractor> extractors)
		{
			_sentryService = sentryService;
			_extractors = extractors;
		}

		public void ExtractZip(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null)
		{
			if (zip == null) { throw new ArgumentNullException("zip"); }
			// Refresh discards cached state so Exists reflects the file on disk at this call.
			zip.Refresh();
			if (!zip.Exists) { throw new ArgumentException("zip '" + zip.FullName + "' did not exist"); }
			if (destination == null) { throw new ArgumentNullException("destination"); }

			// Holds each extractor's failure so that, if none succeeds, all of them are reported
			// together.
			var exceptions = new List<Exception>();
			foreach (var extractor in _extractors)
			{
				try
				{
					extractor.Extract(zip.FullName, destination.FullName);
					return;
				}
				catch (Exception ex)
				{
					_logger.Error(ex, $"Failed extracting zip file {zip?.FullName} using {extractor.GetType().Name}");

					_sentryService.CaptureException(ex);
					exceptions.Add(ex);
				}
			}

			// Reached only when every extractor threw; with no extractors at all, the list is
			// empty and the AggregateException has no inner exceptions.
			throw new AggregateException(exceptions);
		}

		/// <summary>
		/// Expects a gzip-compressed tar; entry names are decoded with Encoding.Default, and
		/// entries land under destination by their stored paths.
		/// </summary>
		public void ExtractTar(FileInfo zip, DirectoryInfo destination)
		{
			using (var inStream = File.OpenRead(zip.FullName))
			using (Stream gzipStream = new GZipInputStream(inStream))
			using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzipStream, Encoding.Default))
			{
				tarArchive.ExtractContents(destination.FullName);
			}
		}

		public void Extract7Zip(FileInfo sevenZip, DirectoryInfo destination)
		{
			if (sevenZip == null) { throw new ArgumentNullException("sevenZip"); }
			if (destination == null) { throw new ArgumentNullException("destination"); }
			sevenZip.Refresh();
			if (!sevenZip.Exists) { throw new FileNotFoundException("7zip '" + sevenZip.FullName + "' did not exist"); }

			try
			{
				var extractor = new SharpCompressExtractor();
				extractor.Extract(sevenZip.FullName, destination.FullName);
			}
			catch (Exception ex)
			{
				// For 7z there is one extractor and no fallback, so the failure goes back to the
				// caller.
				_logger.Error(ex, $"Failed extracting zip file {sevenZip?.FullName} using SharpCompressExtractor");

				_sentryService.CaptureException(ex);
				throw ex;
			}
		}

		public void DeleteEntries(FileInfo zip, String prefix)
		{
			if (zip == null) { throw new ArgumentNullException("zip"); }
			if (!zip.Exists) { throw new ArgumentException("zip '" + zip.FullName + "' did not exist", "zip"); }
			if (String.IsNullOrWhiteSpace(prefix)) { throw new ArgumentNullException("prefix"); }

			using (var file = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip.FullName))
			{
				// Deletions are queued between BeginUpdate and CommitUpdate, so the archive is
				// rewritten once at commit.
				file.BeginUpdate();

				// StartsWith is a case-sensitive, culture-sensitive match on the raw name: prefix
				// "docs" selects both "docs/a.txt" and "docsold.txt"; CleanName normalises
				// separators before Delete.
				var items = from ZipEntry entry in file
							where entry.Name.StartsWith(prefix)
							select ZipEntry.CleanName(entry.Name);

				foreach (var item in items)
				{
					try
					{
						file.Delete(item);
					}
					catch
					{
						// A failed delete is logged at info level and skipped; the other matches
						// are still deleted and the update still commits.
						_logger.Info(String.Format("Error deleting files with prefix '{0}' from '{1}'", prefix, zip.FullName));
					}
				}

				file.CommitUpdate();
				file.Close();
			}
		}

		public void Zip(DirectoryInfo source, FileInfo destination, ZipUtils.ZipFileProcessHandler fileProcessHandler = null, ZipUtils.ZipFileCompletedHandler fileCompletedHandler = null, ZipUtils.ZipSaveProgressHandler saveProgressHandler = null, ZipUtils.ZipErrorHandler errorHandler = null)
		{

			if (source == null) { throw new ArgumentNullException("source"); }
			if (!source.Exists) { throw new ArgumentException("source '" + source.FullName + "' did not exist"); }
			if (destination == null) { throw new ArgumentNullException("destination"); }

			var fastZipEvents = new FastZipEvents { ProgressInterval = TimeSpan.FromSeconds(1) };
			// Each handler is optional: without one the event returns untouched; with one, setting
			// CancelOperation on the args clears ContinueRunning, which tells FastZip to stop.
			fastZipEvents.ProcessFile += (sender, e) =>
				{

					if (fileProcessHandler == null)
					{
						return;
					}

					var start = new ZipFileProcessStartedEventArgs(e.Name);
					fileProcessHandler(start);

					e.ContinueRunning = !start.CancelOperation;

				};
			fastZipEvents.CompletedFile += (sender, e) =>
				{

					if (fileCompletedHandler == null)
					{
						return;
					}

					var completed = new ZipFileCompletedEventArgs(e.Name);
					fileCompletedHandler(completed);

					e.ContinueRunning = !completed.CancelOperation;

				};
			fastZipEvents.Progress += (sender, e) =>
				{

					if (saveProgressHandler == null)
					{
						return;
					}

					var progress = new ZipProgressEventArgs(e.PercentComplete);
					saveProgressHandler(progress);

					e.ContinueRunning = !progress.CancelOperation;
				};
			fastZipEvents.FileFailure += (sender, e) =>
				{
					if (errorHandler == null)
					{
						return;
					}

					// The failing file's name and exception are passed on; leaving CancelOperation
					// false lets FastZip carry on with the next file.
					var failure = new ZipErrorEventArgs(e.Name, e.Exception);
					errorHandler(failure);

					e.ContinueRunning = !failure.CancelOperation;

				};

			var fastZip = new FastZip(fastZipEvents);
			// true recurses into subfolders and the null filter takes every file, so the whole
			// tree of source is zipped with paths relative to it.
			fastZip.CreateZip(destination.FullName, source.FullName, true, null);
		}

		public void ZipFiles(String filename, IEnumerable<ZipItem> zipItems)
		{
			// Each item is read from FullPath and stored under Name, so archive names need not
			// match the file layout.
			using (var zipFile = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(filename))
			{
				zipFile.BeginUpdate();

				foreach (var item in zipItems)
				{
					zipFile.Add(item.FullPath, item.Name);
				}

				zipFile.CommitUpdate();
			}
		}

		/// <summary>
		/// Inject a folder and all it's contents into the root of a zip archive.
		/// </summary>
		/// <param name="zip">The zip archive to add to.</param>
		/// <param name="folderToAdd">The folder of files to add to the root of the archive. This modifies the existing archive instead of creating a new copy.</param>
		/// <exception cref="ArgumentNullException"><paramref name="zip"/> or <paramref name="folderToAdd"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="zip"/> does not point to an existing file, or <paramref name="folderToAdd"/> does not point to an existing directory.</exception>
		public void AddFolderContentsToZip(FileInfo zip, DirectoryInfo folderToAdd)
		{
			if (zip == null) { throw new ArgumentNullException(nameof(zip)); }
			if (!zip.Exists) { throw new ArgumentException("zip '" + zip.FullName + "' did not exist", nameof(zip)); }
			if (folderToAdd == null) { throw new ArgumentNullException(nameof(folderToAdd)); }
			if (!folderToAdd.Exists) { throw new ArgumentException("dirToInject '" + folderToAdd.FullName + "' did not exist", "dirToInject"); }

			// FileMode.Open needs the existing archive; Update mode lets entries be deleted and
			// replaced, and disposing the archive writes the changes back to the file.
			using (FileStream fileStream = new FileStream(zip.FullName, FileMode.Open))
			using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Update))
			{
				AddFolderContentsToZip(archive, folderToAdd.FullName, folderToAdd.FullName);
			}
		}

		/// <summary>
		/// Depth-first walk: files of the current folder are added before each subfolder is
		/// visited, and every call keeps the original root so paths stay relative to it.
		/// </summary>
		private void AddFolderContentsToZip(ZipArchive archive, string rootFolderPath, string currentFolderPath)
		{
			var files = Directory.EnumerateFiles(currentFolderPath);
			var folders = Directory.EnumerateDirectories(currentFolderPath);

			foreach (var fullPathToFile in files)
			{
				// With root C:\in and file C:\in\sub\a.txt, Substring(len + 1) drops the root and
				// its separator, leaving sub\a.txt, then sub/a.txt; rootPath must therefore not
				// end in a separator.
				var relativePath = GetRelativePath(rootFolderPath, fullPathToFile);
				AddFileToZip(archive, fullPathToFile, relativePath);
			}

			foreach (var folder in folders)
			{
				AddFolderContentsToZip(archive, rootFolderPath, folder);
			}
		}

		private void AddFileToZip(ZipArchive archive, string filePath, string relativePath)
		{
			archive.GetEntry(relativePath)?.Delete(); // Delete duplicate entry if it exists to avoid an ArgumentException when adding
			archive.CreateEntryFromFile(filePath, relativePath);
		}

		/// <summary>
		/// Gets a relative path with _unix-style directory separators_ from two paths.
		/// </summary>
		private string GetRelativePath(string rootPath, string fullPath)
		{
			// Pathnames inside zip files use '/'.
			return fullPath
				.Substring(rootPath.Length + 1)
				.Replace(Path.DirectorySeparatorChar, '/');
		}
	}
}
