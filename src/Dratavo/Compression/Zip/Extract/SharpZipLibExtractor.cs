/*
 * Unpacks a zip archive with SharpZipLib into a target folder, creating that folder if it is
 * absent. ExtractSharpAllToStreams walks every entry and cleans illegal characters from each
 * '/'-separated segment. It resolves the full path and aborts with IOException if that path falls
 * outside the target folder. It then creates the parent folder and copies the entry's decompressed
 * stream into a new file. Errors are logged with the archive and entry names and rethrown.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Extensions;
using Dratavo.Logging;
using ICSharpCode.SharpZipLib.Zip;

namespace Dratavo.Compression.Zip.Extract
{
    internal class SharpZipLibExtractor : IZipExtractor
    {
        public void Extract(string zipFilePath, string targetFolderPath)
        {
            using (ZipFile zFile = new ZipFile(zipFilePath))
            {
                if (!Directory.Exists(targetFolderPath))
                    Directory.CreateDirectory(targetFolderPath);
                ExtractSharpAllToStreams(zFile, targetFolderPath);
            }
        }

        private void ExtractSharpAllToStreams(ZipFile zipFile, string targetFolderPath)
        {
            foreach (ZipEntry entry in zipFile)
            {
                var illegalChars = Path.GetInvalidFileNameChars().ToList();
                illegalChars.Remove('\\');
                illegalChars.Remove('/');
                var zipName = entry.Name.Split('/')
                                        .Select(element => illegalChars.Aggregate(element, (c, current) => c.Replace(current, '_')))
                                        .ToList();

                var zipNameWithoutDrivesChars = string.Join("/", zipName);

                string filePath = Path.GetFullPath(Path.Combine(targetFolderPath, zipNameWithoutDrivesChars));
                // This is the same containment check as in the other extractors: 'sub/../../x'
                // resolves above the target folder and throws before anything is written for that
                // entry.
                if (!filePath.StartsWith(targetFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? targetFolderPath : targetFolderPath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new IOException("Aborting unzip due to attempt to unzip entry with relative pathname in file: " + filePath);
                }

                filePath = filePath.PatchForLongPathSupport();
                try
                {
                    // This runs for every entry, directories included, so an entry 'logs/' leaves
                    // an empty 'logs' folder behind.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? string.Empty);
                }
                catch
                {
                    Logger.Error("Error attempting to create target folder {0}.".FormatWith(Path.GetDirectoryName(filePath)));
                    throw;
                }

                // Either the IsDirectory flag or a trailing platform separator marks an entry that
                // needs no file.
                if (!entry.IsDirectory && !entry.Name.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    try
                    {
                        // FileMode.Create truncates an existing file, so a rerun overwrites
                        // earlier output.
                        using (FileStream streamWriter = new FileStream(filePath, FileMode.Create))
                        {
                            zipFile.GetInputStream(entry)
                                   .CopyTo(streamWriter);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error attempting to unzip file " + entry.Name + " from archive " + zipFile.Name + " to destination " + zipNameWithoutDrivesChars);
                        throw;
                    }
                }
            }
        }
    }
} 
