/*
 * Lists the files inside a modpack zip's overrides folder. GetModpackZipInfo opens the archive and
 * asks GetArchiveRootPath whether every entry sits under one shared top-level folder, ignoring
 * __MACOSX entries. It then reads the overrides folder name from manifest.json under that root, or
 * falls back to "overrides". Finally it returns the file paths under that folder, relative to it,
 * with duplicates removed and sorted case-insensitively.
 */
using System;
using System.IO.Compression;
using System.Linq;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Import;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks.Import
{
    internal class ModpacksImportService : IModpacksImportService
    {
        /// <summary>
        /// Folder that macOS archivers add; its entries are left out when deciding the archive
        /// root.
        /// </summary>
        private const string kMacOsxDirectoryName = "__MACOSX";

        private readonly IFileSystemService _fileSystemService;
        
        public ModpacksImportService(IFileSystemService
            fileSystemService)
        {
            _fileSystemService = fileSystemService;
        }

        public GetModpackZipInfoResult GetModpackZipInfo(string sourceZipPath)
        {
            // Checked through the file system service before ZipFile.OpenRead is called.
            if (!_fileSystemService.FileExists(sourceZipPath))
            {
                throw new Exception("Import file not found");
            }

            using (var archive = ZipFile.OpenRead(sourceZipPath))
            {
                var archiveRootPath = GetArchiveRootPath(archive);
                var overridesDirName = GetOverridesDirName(archive, archiveRootPath);
                // NormalizeZipPath strips any trailing slash before "/" is appended, so the prefix
                // cannot match a sibling such as "overrides2". Example: "MyPack/" plus "overrides"
                // gives "MyPack/overrides/".
                var overridesPrefix = NormalizeZipPath($"{archiveRootPath}{overridesDirName}") + "/";

                // An empty Name marks a folder entry, so only files survive. The prefix is matched
                // against the raw FullName, ignoring case. The rest of the path is kept, so
                // "MyPack/overrides/config/a.cfg" becomes "config/a.cfg".
                var files = archive.Entries
                    .Where(entry => !string.IsNullOrEmpty(entry.Name))
                    .Where(entry => entry.FullName.StartsWith(overridesPrefix, StringComparison.OrdinalIgnoreCase))
                    .Select(entry => entry.FullName.Substring(overridesPrefix.Length))
                    .Where(path => !string.IsNullOrWhiteSpace(path))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                return new GetModpackZipInfoResult
                {
                    Files = files,
                };
            }
        }

        private static string GetOverridesDirName(ZipArchive archive, string archiveRootPath)
        {
            // The manifest is looked up only at the detected root, and entry names are normalized
            // first, so "MyPack\manifest.json" also matches.
            var manifestEntryName = NormalizeZipPath(archiveRootPath + "manifest.json");
            var manifestEntry = archive.Entries
                .FirstOrDefault(e => NormalizeZipPath(e.FullName).Equals(manifestEntryName, StringComparison.OrdinalIgnoreCase));

            if (manifestEntry != null)
            {
                using (var reader = new System.IO.StreamReader(manifestEntry.Open()))
                {
                    var manifest = Manifest.LoadJson<Manifest>(reader.ReadToEnd());
                    // A null manifest falls through to the default folder name.
                    if (manifest != null)
                    {
                        return manifest.GetOverridesDir();
                    }
                }
            }

            return "overrides";
        }

        private static string GetArchiveRootPath(ZipArchive archive)
        {
            // Entries with blank names or under __MACOSX are dropped before the root is decided.
            var nonMacOsxEntries = archive.Entries
                .Where(entry => !string.IsNullOrWhiteSpace(entry.FullName) && !IsMacOsxEntry(entry.FullName))
                .ToArray();

            var hasRootFile = nonMacOsxEntries.Any(IsRootFile);

            var rootDirNames = nonMacOsxEntries
                .Select(GetRootDirectoryName)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // The root is used only when no file sits at the top level and exactly one top-level
            // folder exists. "A/x" and "A/y" give "A/". "A/x" and "B/y" give an empty root, as do
            // "manifest.json" and "A/x".
            if (!hasRootFile && rootDirNames.Length == 1)
            {
                return rootDirNames[0] + "/";
            }

            return string.Empty;
        }

        private static bool IsMacOsxEntry(string entryPath)
        {
            var normalized = NormalizeZipPath(entryPath);
            return normalized.Equals(kMacOsxDirectoryName, StringComparison.OrdinalIgnoreCase) ||
                   normalized.StartsWith("__MACOSX/", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRootFile(ZipArchiveEntry entry)
        {
            var normalized = NormalizeZipPath(entry.FullName);
            // A non-empty Name excludes folder entries, and no slash after normalizing means the
            // file is top-level.
            return !string.IsNullOrEmpty(entry.Name) && !normalized.Contains('/');
        }

        private static string GetRootDirectoryName(ZipArchiveEntry entry)
        {
            var normalized = NormalizeZipPath(entry.FullName);
            var separatorIndex = normalized.IndexOf('/');
            // An entry with no slash after trimming, such as a top-level file or a bare folder
            // entry "A/", adds no folder name.
            if (separatorIndex <= 0)
            {
                return null;
            }

            return normalized.Substring(0, separatorIndex);
        }

        private static string NormalizeZipPath(string path)
        {
            // Turns backslashes into slashes and trims slashes at both ends, so "\A\b\" becomes
            // "A/b". A null path stays null.
            return path?.Replace('\\', '/').Trim('/');
        }

    }
}
