/*
 * Unpacks and builds archives. Zip extraction uses SharpZipLib and copies each entry by stream,
 * cleaning its name and refusing any entry that resolves outside the destination. Other methods
 * extract gzip-compressed tar and 7z archives, delete zip entries by name prefix, zip a directory
 * with FastZip while passing its events to optional caller callbacks, build a zip from listed
 * items, and merge a folder into an existing zip with Ionic. ExtractZip checks its arguments, then
 * calls SharpExtractAll, which opens the archive and creates the destination before
 * ExtractSharpAllToStreams writes the entries. The sentry service is used only when ExtractZip
 * fails: the exception is logged, captured and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.Common.Extensions;
using Dratavo.Common.IO;
using Dratavo.Common.Sentry;
using Dratavo.Logging;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;

namespace Dratavo.Compression.Zip
{
    /// <summary>
    ///     Zip utilities that use SharpZipLib and DotNetZip
    /// </summary>
    public class WindowsZipUtils : IZipUtils
    {
        private static readonly LogCategory Logger = new LogCategory("Zip Utils");

        private ISentryService sentryService;

        /// <summary>
        ///     Initializes a WindowsZipUtils
        /// </summary>
        public WindowsZipUtils(ISentryService sentryService)
        {
            this.sentryService = sentryService;
        }

        public void ExtractZip(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null)
        {
            if (zip == null)
            {
                throw new ArgumentNullException(nameof(zip));
            }
            
            // Refresh reloads the cached file state, so Exists below reflects the disk at call
            // time rather than when the FileInfo was created.
            zip.Refresh();

            if (!zip.Exists)
            {
                throw new ArgumentException($"zip '{zip.FullName}' did not exist");
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }
            
            try
            {
                SharpExtractAll(zip, destination, progressHandler);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed extracting zip file {zip?.FullName} using SharpZipLib");
                sentryService.CaptureException(e);
                // A bare rethrow keeps the original stack trace after the failure has been logged
                // and captured.
                throw;
            }
        }
        /// <summary>
        /// Treats the input as a gzip-compressed tar: the GZip stream decompresses, and the tar
        /// reader decodes entry names with Encoding.Default. All three streams are disposed in
        /// reverse order of opening.
        /// </summary>
        public void ExtractTar(FileInfo zip, DirectoryInfo destination)
        {
            using (Stream inStream = File.OpenRead(zip.FullName))
            {
                using (Stream gzipStream = new GZipInputStream(inStream))
                {
                    using (TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzipStream, Encoding.Default))
                    {
                        tarArchive.ExtractContents(destination.FullName);
                    }
                }
            }
        }

        public void DeleteEntries(FileInfo zip, string prefix)
        {
            if (zip == null)
            {
                throw new ArgumentNullException(nameof(zip));
            }

            if (!zip.Exists)
            {
                throw new ArgumentException($"zip '{zip.FullName}' did not exist", "zip");
            }

            if (string.IsNullOrWhiteSpace(prefix))
            {
                throw new ArgumentNullException(nameof(prefix));
            }
            
            // BeginUpdate queues the deletions, and CommitUpdate writes them out in one pass, so
            // the archive is rewritten once and not once per entry.
            using (ZipFile zipFile = new ZipFile(zip.FullName))
            {
                zipFile.BeginUpdate();

                // Matching is a plain StartsWith on the stored entry name, so the prefix "logs/"
                // matches "logs/a.txt" and "logs/sub/b.txt" but not "old/logs/c.txt".
                foreach (ZipEntry entry in zipFile.Cast<ZipEntry>().Where(entry => entry.Name.StartsWith(prefix)))
                {
                    try
                    {
                        // CleanName normalizes the name to the form ZipFile uses to look up
                        // entries. If one deletion throws, the error is logged at Info level and
                        // the loop goes on with the remaining matches.
                        zipFile.Delete(ZipEntry.CleanName(entry.Name));
                    }
                    catch
                    {
                        Logger.Info($"Error deleting files with prefix '{prefix}' from '{zip.FullName}'");
                    }
                }

                zipFile.CommitUpdate();
                zipFile.Close();
            }
        }
        
        public void Zip(
            DirectoryInfo source, 
            FileInfo destination, 
            ZipUtils.ZipFileProcessHandler fileProcessHandler = null, 
            ZipUtils.ZipFileCompletedHandler fileCompletedHandler = null,
            ZipUtils.ZipSaveProgressHandler saveProgressHandler = null,
            ZipUtils.ZipErrorHandler errorHandler = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (!source.Exists)
            {
                throw new ArgumentException($"source '{source.FullName}' did not exist");
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // With a one-second ProgressInterval, FastZip raises Progress about once per second
            // while a file is being compressed, not for every buffer written.
            FastZipEvents events = new FastZipEvents { ProgressInterval = TimeSpan.FromSeconds(1) };
            // Each handler follows the same pattern. With no callback it returns and leaves
            // ContinueRunning unchanged. Otherwise it wraps the event data, calls the callback and
            // sets ContinueRunning to false when the callback sets CancelOperation, which stops
            // FastZip.
            events.ProcessFile += (sender, e) =>
            {
                if(fileProcessHandler == null) return;
                ZipFileProcessStartedEventArgs eventArgs = new ZipFileProcessStartedEventArgs(e.Name);
                fileProcessHandler.Invoke(eventArgs);
                e.ContinueRunning = !eventArgs.CancelOperation;
            };
            events.CompletedFile += (sender, e) =>
            {
                if (fileCompletedHandler == null) return;
                ZipFileCompletedEventArgs eventArgs = new ZipFileCompletedEventArgs(e.Name);
                fileCompletedHandler.Invoke(eventArgs);
                e.ContinueRunning = !eventArgs.CancelOperation;
            };
            events.Progress += (sender, e) =>
            {
                if (saveProgressHandler == null) return;
                ZipProgressEventArgs eventArgs = new ZipProgressEventArgs(e.PercentComplete);
                saveProgressHandler.Invoke(eventArgs);
                e.ContinueRunning = !eventArgs.CancelOperation;
            };
            events.FileFailure += (sender, e) => 
            {
                if (errorHandler == null) return;
                ZipErrorEventArgs eventArgs = new ZipErrorEventArgs(e.Name, e.Exception);
                errorHandler.Invoke(eventArgs);
                e.ContinueRunning = !eventArgs.CancelOperation;
            };

            FastZip zip = new FastZip(events);
            // The third argument turns on recursion into subdirectories, and the null file filter
            // includes every file under source.
            zip.CreateZip(destination.FullName, source.FullName, true, null);
        }

        public void Extract7Zip(FileInfo sevenZip, DirectoryInfo destination)
        {
            if (sevenZip == null) { throw new ArgumentNullException(nameof(sevenZip)); }
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            // Only null checks happen here. Checking that the archive exists and reading it are
            // left to the extractor.
            new Extract.SharpCompressExtractor().Extract(sevenZip.FullName, destination.FullName);
        }

        public void ZipFiles(string filename, IEnumerable<ZipItem> zipItems)
        {
            using (ZipFile zipFile = ZipFile.Create(filename))
            {
                zipFile.BeginUpdate();
                
                // Each item's file on disk at FullPath is queued under the entry name item.Name.
                // The archive is written when CommitUpdate runs.
                foreach (ZipItem item in zipItems)
                {
                    zipFile.Add(item.FullPath, item.Name);
                }

                zipFile.CommitUpdate();
                zipFile.Close();
            }
        }

        public void AddFolderContentsToZip(FileInfo zip, DirectoryInfo dirToInject)
        {
            if (zip == null)
            {
                throw new ArgumentNullException(nameof(zip));
            }

            if (!zip.Exists)
            {
                throw new ArgumentException($"zip '{zip.FullName}' did not exist", "zip");
            }

            if (dirToInject == null)
            {
                throw new ArgumentNullException(nameof(dirToInject));
            }

            if (!dirToInject.Exists)
            {
                throw new ArgumentException($"dirToInject '{dirToInject.FullName}' did not exist", nameof(dirToInject));
            }

            // Runs in two passes. First Ionic reads the existing zip, merges the folder's contents
            // and saves the result into memory, because it cannot save over the file it is still
            // reading. Then the original path is rewritten from that in-memory copy. The whole
            // updated archive is held in memory while this happens.
            using (MemoryStream outStream = new MemoryStream())
            {
                using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(zip.FullName))
                {
                    zipFile.UpdateDirectory(dirToInject.FullName);
                    zipFile.Save(outStream);
                }

                // Save leaves the stream positioned at its end, so without rewinding, Read would
                // find no archive data.
                outStream.Position = 0; // Rewind
                using (Ionic.Zip.ZipOutputStream outputStream = new Ionic.Zip.ZipOutputStream(zip.FullName))
                {
                    using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(outStream))
                    {
                        foreach (Ionic.Zip.ZipEntry entry in zipFile)
                        {
                            // Every entry from the merged archive is decompressed and written
                            // again into a new archive at the original path.
                            outputStream.PutNextEntry(entry.FileName);
                            entry.Extract(outputStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes every entry of an open archive under targetFolder. Before writing, it cleans the
        /// path segments and checks that the resolved path stays inside the folder. The first
        /// failure throws and stops the loop, and files already written stay on disk.
        /// </summary>
        private void ExtractSharpAllToStreams(ZipFile zipFile, DirectoryInfo targetFolder)
        {
            foreach (ZipEntry zipEntry in zipFile)
            {
                // The list of invalid characters is rebuilt for every entry. Both slash characters
                // are kept so that the entry's folder structure survives.
                List<char> illegalChars = Path.GetInvalidFileNameChars().ToList();
                // Don't remove directory ending/delimiters
                illegalChars.Remove('\\');
                illegalChars.Remove('/');
                // Each '/'-separated segment has its invalid characters replaced by '_'. On
                // Windows, for example, "docs/a:b.txt" becomes "docs/a_b.txt". Backslashes and
                // ".." segments pass through unchanged and are resolved by GetFullPath below.
                List<string> entryFilePartsCorrected = zipEntry.Name
                    .Split(new[] { '/' })
                    .Select(element => illegalChars.Aggregate(element, (c, current) => c.Replace(current, '_')))
                    .ToList();

                string fileName = string.Join("/", entryFilePartsCorrected);

                var zipEntryFullName = Path.GetFullPath(Path.Combine(targetFolder.FullName,fileName));
                // The trailing separator makes the prefix check compare whole folder names, so
                // "C:\out" cannot match "C:\output\x".
                var targetFolderFullName = targetFolder.FullName.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? targetFolder.FullName
                    : targetFolder.FullName + Path.DirectorySeparatorChar.ToString();

                // The comparison ignores case. For example, an entry "../evil.txt" resolves to the
                // parent of targetFolder, fails this check and aborts the whole extraction.
                if (!zipEntryFullName.StartsWith(targetFolderFullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new IOException("Aborting unzip due to attempt to unzip entry with relative pathname in file: " + zipEntryFullName);
                }

                // The long-path patch is applied only after the containment check, so the check
                // compares plain full paths.
                zipEntryFullName = Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(zipEntryFullName);

                try
                {
                    // This creates the entry's parent folder. A directory entry such as "dir/"
                    // resolves with a trailing separator, so the directory itself is created here.
                    // GetDirectoryName returns null for a root path, and the ?? turns that into an
                    // empty string.
                    Directory.CreateDirectory(Path.GetDirectoryName(zipEntryFullName) ?? string.Empty);
                }
                catch 
                {
                    Logger.Error("Error attempting to create target folder {0}.".FormatWith(Path.GetDirectoryName(zipEntryFullName)));
                    throw;
                }

                if (!zipEntry.IsDirectory)
                {
                    // Entries flagged as files are skipped if their names end with the platform
                    // separator, so nothing is written for them.
                    if (!zipEntry.Name.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        try
                        {
                            // FileMode.Create overwrites any existing file at the target path.
                            using (FileStream streamWriter = new FileStream(zipEntryFullName, FileMode.Create))
                            {
                                zipFile.GetInputStream(zipEntry).CopyTo(streamWriter);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, $"Error attempting to unzip file {zipEntry.Name} from archive {zipFile.Name} to destination {fileName}");
                            throw;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Opens the archive, creates the destination folder if it is missing and extracts
        /// everything. The ZipFile is disposed when extraction ends, whether it succeeds or throws.
        /// </summary>
        private void SharpExtractAll(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler)
        {
            using (ZipFile zipfile = new ZipFile(zip.FullName))
            {
                if (!destination.Exists)
                {
                    destination.Create();
                }
                ExtractSharpAllToStreams(zipfile, destination);
            }
        }
    }
}
