/*
 * Unpacks an archive through SharpCompress, whose ArchiveFactory detects the format from the file.
 * Extract checks its arguments and that the archive exists, and creates the target folder if
 * needed. It then streams the entries through a forward-only reader in ExtractAll. Each file entry
 * has its path cleaned segment by segment, is resolved and checked to stay inside the target
 * folder, gets its parent folder created and is written with overwrite. Directory entries are
 * skipped, so empty folders in the archive are not recreated. Failures are logged and rethrown.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Extensions;
using Dratavo.Logging;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Dratavo.Compression.Zip.Extract
{
    internal class SharpCompressExtractor : IZipExtractor
    {
        public void Extract(string zipFilePath, string targetFolderPath)
        {
            // Blank or whitespace-only paths are rejected up front as ArgumentNullException, not
            // only null ones.
            if (string.IsNullOrWhiteSpace(zipFilePath))
            {
                throw new ArgumentNullException(nameof(zipFilePath));
            }

            if (string.IsNullOrWhiteSpace(targetFolderPath))
            {
                throw new ArgumentNullException(nameof(targetFolderPath));
            }

            if (!File.Exists(zipFilePath))
            {
                throw new FileNotFoundException("Archive not found", zipFilePath);
            }

            if (!Directory.Exists(targetFolderPath))
            {
                Directory.CreateDirectory(targetFolderPath);
            }

            using (var arch = ArchiveFactory.Open(zipFilePath))
            using (var reader = arch.ExtractAllEntries())
            {
                ExtractAll(reader, targetFolderPath);
            }
        }

        private void ExtractAll(IReader reader, string targetFolderPath)
        {
            while (reader.MoveToNextEntry())
            {
                IEntry entry = reader.Entry;
                if (!entry.IsDirectory)
                {
                    var illegalChars = Path.GetInvalidFileNameChars().ToList();
                    illegalChars.Remove('\\');
                    illegalChars.Remove('/');
                    // Both '/' and '\' count as separators here, and the segments are rejoined
                    // with the platform separator, so 'a\b.txt' becomes a nested file on Unix as
                    // well.
                    var key = entry.Key
                        .Split(new[] {'/', '\\'}, StringSplitOptions.None)
                        .Select(element => illegalChars.Aggregate(element, (current, ch) => current.Replace(ch, '_')))
                        .ToArray();

                    var zipNameWithoutDrivesChars = string.Join(Path.DirectorySeparatorChar.ToString(), key);

                    string filePath = Path.GetFullPath(Path.Combine(targetFolderPath, zipNameWithoutDrivesChars));
                    // The target is normalised too, so a relative target such as 'out' is compared
                    // in its absolute form with a trailing separator, for example 'C:\work\out\'.
                    if (!filePath.StartsWith(Path.GetFullPath(targetFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? targetFolderPath : targetFolderPath + Path.DirectorySeparatorChar), StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new IOException("Aborting unzip due to attempt to unzip entry with relative pathname in file: " + filePath);
                    }

                    filePath = filePath.PatchForLongPathSupport();
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? string.Empty);
                    }
                    catch
                    {
                        Logger.Error("Error attempting to create target folder {0}.".FormatWith(Path.GetDirectoryName(filePath)));
                        throw;
                    }

                    try
                    {
                        reader.WriteEntryToFile(filePath,
                        new ExtractionOptions()
                        {
                            ExtractFullPath = false,
                            Overwrite = true
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error extracting entry '" + entry.Key + "' to destination '" + filePath + "'");
                        throw;
                    }
                }
            }
        }
    }
}
