/*
 * Archive operations over zip, 7zip and tar files. They cover listing and reading zip entries and
 * writing zips from entries or from a folder. Extraction reports progress through an operation
 * context or a callback. Cancellation tokens apply to the folder-zip and extract paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Dratavo.Domain.Operation;

namespace Dratavo.Domain.IO
{
    public interface IFileArchiveService
    {
        ZipEntryInfo[] GetZipEntries(string filePath);
        string ReadZipEntry(string filePath, string entryPath);
        void ZipEntries(string zipFilePath, IEnumerable<ZipEntry> files, CompressionLevel compressionLevel = CompressionLevel.Fastest);
        /// <summary>
        /// progressCallback is optional, and the default token never cancels.
        /// </summary>
        void ZipFolder(string sourceFolderPath, string destZipPath, Action<int> progressCallback = null, CancellationToken cancellationToken = default);
        void UnzipFile(FileInfo zip, DirectoryInfo destination, IOperationContext operationContext, int progressInterval = 1);
        /// <summary>
        /// Unzip, or extract, 7zip file
        /// </summary>
        void Un7ZipFile(FileInfo zip, DirectoryInfo destination, IOperationContext operationContext, int progressInterval = 1);
        /// <summary>
        /// Returns the extracted paths as an enumerable, and excludePatterns defaults to null.
        /// </summary>
        IEnumerable<string> ExtractFile(string filePath, string destination, string[] excludePatterns = null, CancellationToken cancellationToken = default);
        void UntarFile(string tarFilePath, string targetFolderPath);
        void TarFile(FileInfo outputFile, DirectoryInfo inputDir, IEnumerable<string> filePaths, DateTime? overrideModTime);
    }
}
