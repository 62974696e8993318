/*
 * Unpacks a zip archive with System.IO.Compression into a target folder, creating that folder if
 * it is absent. Extract opens the archive and hands it to ExtractAll. For each entry, ExtractAll
 * replaces characters that are illegal in file names, resolves the full output path and rejects
 * any path that lands outside the target folder. It then creates the parent folder and writes the
 * file, overwriting any existing one. Any failure is logged and rethrown, which stops the run and
 * leaves files already written in place.
 */
using Dratavo.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dratavo.Common.Extensions;
using Dratavo.Logging;

namespace Dratavo.Compression.Zip.Extract
{
    internal class NativeExtractor : IZipExtractor
    {
        public void Extract(string zipFilePath, string targetFolderPath)
        {
            using (ZipArchive zFile = ZipFile.OpenRead(zipFilePath))
            {
                if (!Directory.Exists(targetFolderPath))
                {
                    Directory.CreateDirectory(targetFolderPath);
                }

                ExtractAll(zFile, targetFolderPath);
            }
        }

        private void ExtractAll(ZipArchive zipFile, string targetFolderPath)
        {
            foreach (ZipArchiveEntry entry in zipFile.Entries)
            {
                var illegalChars = Path.GetInvalidFileNameChars().ToList();
                illegalChars.Remove('\\');
                illegalChars.Remove('/');
                // Each '/'-separated segment is cleaned on its own, so '/' survives as the
                // separator. On Windows ':' is invalid, so 'C:/x.txt' becomes 'C_/x.txt' and stays
                // relative to the target.
                var zipName = entry.FullName.Split('/')
                                        .Select(element => illegalChars.Aggregate(element, (c, current) => c.Replace(current, '_')))
                                        .ToList();

                var zipNameWithoutDrivesChars = string.Join("/", zipName);

                string filePath = Path.GetFullPath(Path.Combine(targetFolderPath, zipNameWithoutDrivesChars));
                // The trailing separator stops a sibling path such as 'C:\out2\a' from matching
                // the target 'C:\out'. An entry named '../a.txt' resolves above the target, so it
                // throws here before anything is written.
                if (!filePath.StartsWith(targetFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? targetFolderPath : targetFolderPath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new IOException("Aborting unzip due to attempt to unzip entry with relative pathname in file: " + filePath);
                }

                filePath = filePath.PatchForLongPathSupport();
                try
                {
                    // This runs before the directory-entry skip below, so an entry 'docs/'
                    // resolves to 'C:\out\docs\' and still creates an empty 'docs' folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? string.Empty);
                }
                catch
                {
                    Logger.Error("Error attempting to create target folder {0}.".FormatWith(Path.GetDirectoryName(filePath)));
                    throw;
                }

                if (string.IsNullOrEmpty(entry.Name) && (entry.FullName.EndsWith("/") || entry.FullName.EndsWith(Path.DirectorySeparatorChar.ToString())))
                {
                    continue;
                }

                try
                {
                    entry.ExtractToFile(filePath, true);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error attempting to unzip file " + entry.Name + " to destination " + zipNameWithoutDrivesChars);
                    throw;
                }
            }
        }
    }
}
