/*
 * Provides zip, 7z and tar operations on files and folders. Zip inspection, entry reading and
 * selective extraction use System.IO.Compression. Zipping whole folders and the retried full
 * extractions go through the ZipUtils helper, and tar goes through SharpZipLib. ExtractFile and
 * UntarFile abort on entries that would land outside the target folder. UnzipFile and Un7ZipFile
 * push extraction progress into the operation context, optionally scaled into a slice of a parent
 * operation's progress range. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Dratavo.Compression.Zip;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Extensions;
using Dratavo.Radium.Utilities;
using ICSharpCode.SharpZipLib.Tar;
using RuntimeInformation = System.Runtime.InteropServices.RuntimeInformation;
using OSPlatform = System.Runtime.InteropServices.OSPlatform;

namespace Dratavo.TechService.IO;

public class FileArchiveService : IFileArchiveService
{
    public ZipEntryInfo[] GetZipEntries(string filePath)
    {
        using (var archive = ZipFile.OpenRead(filePath))
        {
            // Directory entries in a zip end in "/", so their Name (the part after the last slash)
            // is empty, which is what marks IsDirectory.
            var entries = archive.Entries.Select(entry => new ZipEntryInfo
            {
                Path = entry.FullName,
                IsDirectory = string.IsNullOrEmpty(entry.Name)
            }).ToArray();

            return entries;
        }
    }

    public string ReadZipEntry(string filePath, string entryPath)
    {
        using (var archive = ZipFile.OpenRead(filePath))
        {
            var entry = archive.GetEntry(entryPath);
                
            // A directory entry counts as not found, so asking for "docs/" throws instead of
            // returning empty text.
            if (entry == null || string.IsNullOrEmpty(entry.Name))
                throw new FileNotFoundException($"ZIP entry not found: {entryPath}");

            using (var entryStream = entry.Open())
            using (var streamReader = new StreamReader(entryStream))
            {
                return streamReader.ReadToEnd();
            }
        }
    }

    public void ZipEntries(string zipFilePath, IEnumerable<ZipEntry> entries, CompressionLevel compressionLevel = CompressionLevel.Fastest)
    {
        using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
        {
            foreach (var entry in entries)
            {
                // The folder is walked relative to its parent, so its own name becomes the
                // top-level prefix: SourcePath "C:\a\b" stores "C:\a\b\x.txt" as "b/x.txt".
                if (entry.IsDirectory)
                {
                    var parentSourceDir = Path.GetDirectoryName(entry.SourcePath);
                    AddDirectoryToArchive(entry.SourcePath, zip, parentSourceDir, compressionLevel);
                }
                else
                {
                    // With no ArchivePath the entry sits at the archive root under entry.Name,
                    // which may differ from the source file's own name.
                    var archiveEntryPath = string.IsNullOrEmpty(entry.ArchivePath) ? entry.Name : Path.Combine(entry.ArchivePath, entry.Name);
                    ZipFileExtensions.CreateEntryFromFile(zip, entry.SourcePath, archiveEntryPath, compressionLevel);
                }
            }
        }
    }
    
    public void ZipFolder(string sourceFolderPath, string destZipPath, Action<int> progressCallback = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        // On Windows both paths are rewritten for long path support before any file access.
        var isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        sourceFolderPath = isWindows ? sourceFolderPath.PatchForLongPathSupport() : sourceFolderPath;
        destZipPath = isWindows ? destZipPath.PatchForLongPathSupport() : destZipPath;

        ZipErrorEventArgs firstFileFailure = null;

        // Only the first failing file is recorded, and the whole zip is cancelled at that point.
        // ThrowIfZipFailed turns that record into a ZipUtilsException once ZipUtils returns.
        Dratavo.Compression.Zip.ZipUtils.ZipErrorHandler onError = (ZipErrorEventArgs e) =>
        {
            if (firstFileFailure == null)
            {
                firstFileFailure = e;
            }

            e.CancelOperation = true;
        };

        void ThrowIfZipFailed()
        {
            if (firstFileFailure != null)
            {
                throw new ZipUtilsException($"Zip failed writing '{firstFileFailure.Name}': {firstFileFailure.Exception?.Message ?? "unknown error"}", firstFileFailure.Exception);
            }
        }

        // With no progress callback and a token that cannot be cancelled, the file count and
        // per-file callbacks are skipped.
        if (progressCallback == null && !cancellationToken.CanBeCanceled)
        {
            ZipUtils.Zip(new DirectoryInfo(sourceFolderPath), new FileInfo(destZipPath), null, null, null, onError);
            ThrowIfZipFailed();
            return;
        }

        // The up-front file count turns ZipUtils' per-file percent into an overall percent.
        var totalFilesToZip = System.IO.Directory.GetFiles(sourceFolderPath, "*", System.IO.SearchOption.AllDirectories).Length;
        var zippedFilesCount = 0;
        var lastReportedProgress = 0;

        ZipUtils.Zip(new DirectoryInfo(sourceFolderPath), new FileInfo(destZipPath),
            fileProcess =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    fileProcess.CancelOperation = true;
                }
            },
            fileComplete =>
            {
                zippedFilesCount++;
            },
            progress =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    progress.CancelOperation = true;
                    return;
                }

                int totalPercent;
                if (totalFilesToZip > 0)
                {
                    // Example: 10 files, 3 finished, current file at 50 gives (3 + 0.5) / 10 =
                    // 0.35, reported as 35.
                    var currentFileProgress = progress.Progress / 100.0;
                    var totalProgress = (zippedFilesCount + currentFileProgress) / totalFilesToZip;
                    totalPercent = (int)(totalProgress * 100);
                }
                else
                {
                    // In an empty folder the current file's percent is used as is.
                    totalPercent = Convert.ToInt32(progress.Progress);
                }

                // Only rising values up to 100 are reported, so repeated or lower percents never
                // reach the callback.
                if (totalPercent > lastReportedProgress && totalPercent <= 100)
                {
                    lastReportedProgress = totalPercent;
                    progressCallback?.Invoke(totalPercent);
                }
            },
            onError);

        // Cancellation is checked before recorded failures, so a cancelled run throws
        // OperationCanceledException even if a file also failed.
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfZipFailed();
    }
    
    /// <param name="progressInterval"> Percent.</param>
    public void UnzipFile(FileInfo zip, DirectoryInfo destination, IOperationContext operationContext, int progressInterval = 1)
    {
        // The starting progress and the width of the next interval are captured once, before
        // extraction, so every callback scales into the same range.
        var rollupStartValue = operationContext.Progress;
        var rollupInterval = operationContext.OperationProgress.GetNextProgressInterval();
        try
        {
            // The extraction is handed to Retry.Do with a 3-second delay and a count of 3. The
            // AggregateException it throws is unwrapped, so callers see its first inner exception.
            Retry.Do(() => ZipUtils.ExtractZip(zip, destination, (int numExtracted, int total, bool isDirectory) =>
            {
                HandleExtractProgress(numExtracted, total, isDirectory, operationContext, progressInterval, rollupStartValue, rollupInterval);
            }), TimeSpan.FromSeconds(3), "UnzipFileInstallTask.Run -> ZipUtils.ExtractZip", 3);
        }
        catch (AggregateException ex)
        {
            throw ex.InnerException;
        }
    }

    public void Un7ZipFile(FileInfo zip, DirectoryInfo destination, IOperationContext operationContext, int progressInterval = 1)
    {
        var rollupStartValue = operationContext.Progress;
        var rollupInterval = operationContext.OperationProgress.GetNextProgressInterval();
        try
        {
            // Same retry, unwrapping and progress handling as UnzipFile, but for 7z archives.
            Retry.Do(() => ZipUtils.Extract7Zip(zip, destination, (numExtracted, total, isDirectory) =>
            {
                HandleExtractProgress(numExtracted, total, isDirectory, operationContext, progressInterval, rollupStartValue, rollupInterval);
            }), TimeSpan.FromSeconds(3), "UnzipFileInstallTask.Run -> ZipUtils.Extract7Zip", 3);
        }
        catch (AggregateException ex)
        {
            throw ex.InnerException;
        }
    }

    public IEnumerable<string> ExtractFile(string filePath, string targetFolderPath, string[] excludePatterns = null, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("The specified archive file does not exist.", filePath);
        }

        // The folder is created first so the full-path prefix below refers to a real location; an
        // existing folder is left as is.
        Directory.CreateDirectory(targetFolderPath);

        // The trailing separator stops a sibling folder from passing the prefix test: "C:\out2\x"
        // does not start with "C:\out\".
        var targetRoot = Path.GetFullPath(targetFolderPath).TrimEnd(Path.DirectorySeparatorChar);
        var targetRootWithSep = targetRoot + Path.DirectorySeparatorChar;

        var extractedFiles = new List<string>();
        using (var archive = ZipFile.OpenRead(filePath))
        {
            foreach (var entry in archive.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Exclusion is tested on the raw entry path before the traversal check, so an
                // excluded entry is skipped even if its path points outside.
                var excludeEntry = ShouldExclude(entry.FullName, excludePatterns);
                if (excludeEntry)
                    continue;

                var destinationPath = Path.Combine(targetFolderPath, entry.FullName);

                // Guard against zip-slip / path traversal: a malicious entry like
                // "../../../Startup/evil.bat" must not escape the target folder.
                if (!Path.GetFullPath(destinationPath).StartsWith(targetRootWithSep, StringComparison.Ordinal))
                {
                    throw new IOException($"Aborting extraction of '{filePath}': entry '{entry.FullName}' resolves outside '{targetFolderPath}'");
                }

                if (string.IsNullOrEmpty(entry.Name))
                {
                    // Directory entry in the archive.
                    Directory.CreateDirectory(destinationPath);
                }
                else
                {
                    var parentDir = Path.GetDirectoryName(destinationPath);
                    if (parentDir != null)
                    {
                        Directory.CreateDirectory(parentDir);
                    }
                    // Existing files at the destination are overwritten.
                    ZipFileExtensions.ExtractToFile(entry, destinationPath, true);
                    // Only files are returned; directory entries are created but not listed.
                    extractedFiles.Add(destinationPath);
                }
            }
        }
        return extractedFiles;
    }

    public void UntarFile(string tarFilePath, string targetFolderPath)
    {
        // Guard against tar-slip / path traversal: abort on any entry whose
        // name resolves outside the target folder (mirrors the ExtractFile zip guard).
        var targetRoot = Path.GetFullPath(targetFolderPath).TrimEnd(Path.DirectorySeparatorChar);
        var targetRootWithSep = targetRoot + Path.DirectorySeparatorChar;

        // Entry names are decoded with Encoding.Default.
        using (var fileStream = File.OpenRead(tarFilePath))
        using (var tarArchive = TarArchive.CreateInputTarArchive(fileStream, TarBuffer.DefaultBlockFactor, Encoding.Default))
        {
            // SharpZipLib raises this event for each entry it extracts, and an exception thrown
            // here stops ExtractContents.
            tarArchive.ProgressMessageEvent += (archive, entry, message) =>
            {
                // Rooted names are rejected outright, because Path.Combine would drop the target
                // folder for them. A separator is appended to the resolved path, so an entry that
                // resolves to the root itself, such as ".", passes. "a/../.." resolves above the
                // root and is rejected.
                var unsafeEntryName = Path.IsPathRooted(entry.Name)
                    || !(Path.GetFullPath(Path.Combine(targetFolderPath, entry.Name)) + Path.DirectorySeparatorChar).StartsWith(targetRootWithSep, StringComparison.Ordinal);

                if (unsafeEntryName)
                {
                    throw new IOException($"Aborting extraction of '{tarFilePath}': entry '{entry.Name}' resolves outside '{targetFolderPath}'");
                }
            };
            tarArchive.ExtractContents(targetFolderPath);
        }
    }
    
    public void TarFile(FileInfo outputFile, DirectoryInfo inputDir, IEnumerable<string> filePaths, DateTime? overrideModTime)
    {
        using (var fileStream = File.Create(outputFile.FullName))
        using(var tarArchive = TarArchive.CreateOutputTarArchive(fileStream))
        {
            foreach (var filePath in filePaths)
            {
                // filePaths must be relative to inputDir; the file on disk is read from inputDir
                // joined with that path using forward slashes.
                var entryPath = $"{inputDir}/{filePath}".ToForwardSlashSeparators();
                var tarEntry = TarEntry.CreateEntryFromFile(entryPath);
                if(overrideModTime != null)
                {
                    // When an override time is given, it replaces the file's own timestamp in the
                    // tar header.
                    tarEntry.ModTime = overrideModTime.Value;
                }
                // The name is reset to the relative path, so the archive does not store the full
                // disk path.
                tarEntry.Name = filePath;
                        
                tarArchive.WriteEntry(tarEntry, true);                   
            }
        }        
    }

    /// <summary>
    /// Runs once per extracted entry. Checking cancellation first lets a cancel request stop
    /// extraction from inside the callback. Directory entries pass through both blocks below.
    /// </summary>
    private void HandleExtractProgress(int numExtracted, int total, bool isDirectory, IOperationContext operationContext, int progressInterval, int rollupStartValue, int rollupInterval)
    {
        operationContext.CancellationToken.CheckCancellation();

        if (isDirectory)
        {
            if (operationContext.ReportsNumericProgress && total > 0)
            {
                // Example: 25 of 200 entries gives 12. With progressInterval 5 only multiples of 5
                // are written, and with 1 every percent is written.
                var currentValue = (int)(((double)numExtracted / (double)total) * 100);
                if (currentValue % progressInterval == 0)
                {
                    if (operationContext.OperationProgress.RollupProgress)
                    {
                        // Rollup maps 0–100 into the parent slice: start 40, interval 20, current
                        // 50 gives 40 + 20 * 50 / 100 = 50.
                        operationContext.Progress = rollupStartValue + (rollupInterval * currentValue / 100);
                    }
                    else
                    {
                        operationContext.Progress = currentValue;
                    }
                }
            }
        }
        if (operationContext.ReportsNumericProgress)
        {
            var currentValue = (int)(((double)numExtracted / (double)total) * 100);
            if (currentValue % progressInterval == 0)
            {
                if (operationContext.OperationProgress.RollupProgress)
                {
                    operationContext.Progress = rollupStartValue + (rollupInterval * currentValue / 100);
                }
                else
                {
                    operationContext.Progress = currentValue;
                }
            }
        }
    }
    
    private bool ShouldExclude(string entryName, string[] excludePatterns)
    {
        // A null pattern array excludes nothing. Otherwise the first matching pattern excludes the
        // entry, and an invalid pattern makes Regex.IsMatch throw ArgumentException.
        if (excludePatterns == null) return false;

        foreach (var pattern in excludePatterns)
        {
            if (Regex.IsMatch(entryName, pattern, RegexOptions.IgnoreCase))
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Recurses depth-first, adding files before subfolders. Paths are made relative by cutting
    /// baseDir off the front and converting to forward slashes.
    /// </summary>
    private void AddDirectoryToArchive(string sourceDir, ZipArchive archive, string baseDir, CompressionLevel compressionLevel)
    {
        foreach (var file in Directory.EnumerateFiles(sourceDir))
        {
            var relativePath = file.Substring(baseDir.Length).TrimStart(Path.DirectorySeparatorChar).ToForwardSlashSeparators();
            ZipFileExtensions.CreateEntryFromFile(archive, file, relativePath, compressionLevel);
        }

        foreach (var directory in Directory.EnumerateDirectories(sourceDir))
        {
            // The trailing "/" marks the entry as a directory, which keeps empty folders in the
            // archive.
            var relativePath = directory.Substring(baseDir.Length).TrimStart(Path.DirectorySeparatorChar).ToForwardSlashSeparators() + "/";
            archive.CreateEntry(relativePath, compressionLevel);
            AddDirectoryToArchive(directory, archive, baseDir, compressionLevel);
        }
    }
}
