/*
 * Installs UE4SS into a game's Binaries/Win64 folder or its ue4ss subfolder, patches its settings
 * ini, and adds lines to mods.txt. InstallAsync resolves two paths from the layout and removes
 * legacy files. If UE4SS is already installed, it only re-patches the ini. Otherwise it downloads
 * the zip to a temp file, extracts it to a temp folder, copies the result into place, deletes both
 * temp items and patches the ini. Both InstallAsync and EnableMod do their file work inside work
 * passed to the serial queue.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Common.Url;
using Dratavo.Compression.Zip;
using Dratavo.Domain.IO;
using Dratavo.Games.Core;
using Dratavo.Games.Core.UE4SS;
using Dratavo.Logging;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;

namespace Dratavo.Games.Modloader.Ue4ss;

internal class UE4SSManagementService : IUE4SSManagementService
{
    readonly ILogger                    _logger;
    readonly IFileSystemService         _fileSystemService;
    readonly IFileDownloadService       _fileDownloadService;
    /// <summary>
    /// InstallAsync and EnableMod both hand their file changes to this queue as async work.
    /// </summary>
    readonly IUE4SSSerialExecutionQueue _uE4SSSerialExecutionQueue;

    /// <summary>
    /// Used whenever InstallAsync receives a null downloadUrl.
    /// </summary>
    const string kDefaultDownloadUrl = "https://github.com/UE4SS-RE/RE-UE4SS/releases/download/v3.0.1/UE4SS_v3.0.1.zip";

    public UE4SSManagementService(ILogger                    logger, IFileSystemService fileSystemService,
        IFileDownloadService       fileDownloadService, IUE4SSSerialExecutionQueue uE4SSSerialExecutionQueue)
    {
        _logger                    = logger;
        _fileSystemService         = fileSystemService;
        _fileDownloadService       = fileDownloadService;
        _uE4SSSerialExecutionQueue = uE4SSSerialExecutionQueue;
    }

    /// <summary>
    /// Install UE4SS
    /// </summary>
    /// <param name="targetPath">Path to the 'TargetGame'/WindowsNoEditor folder</param>
    /// <param name="layout">Where UE4SS/ue4ss files land relative to targetPath</param>
    public async Task InstallAsync(string targetPath, Ue4ssLayout layout = Ue4ssLayout.Default, string downloadUrl = null)
    {
        // Errors that surface through the awaited Enqueue task are logged here and then rethrown
        // to the caller. This includes a layout that neither resolver accepts.
        try
        {
            // installing UE4SS modifies the same folder across games and mods, that's why it's being queued
            await _uE4SSSerialExecutionQueue.Enqueue(async () =>
            {
                // The two paths differ only for Ue4ssFolderInZip. For example, with target
                // C:/G/Game, ue4ssPath is C:/G/Game/Binaries/Win64/ue4ss while extractPath is
                // C:/G/Game/Binaries/Win64.
                string ue4ssPath    = ResolveUe4ssPath(targetPath, layout);
                string extractPath  = ResolveExtractPath(targetPath, layout);

                // get rid of legacy files, which were causing issues during the mods startup
                RemoveLegacyFiles(ue4ssPath);

                // An existing install skips the download, but the ini patch is still applied so
                // bUseUObjectArrayCache is forced to false there too.
                if (IsInstalled(ue4ssPath))
                {
                    PatchConfig(ue4ssPath);
                    return;
                }

                // The URL's query is passed through UrlEncodingParser and written back before
                // builder.Uri is used for the download.
                var builder = new UriBuilder(downloadUrl ?? kDefaultDownloadUrl);
                var queryParser = new UrlEncodingParser(builder.Query);
                builder.Query = queryParser.ToString();

                var zippedFilename = Utility.GetNextTempfile(".zip");
                await _fileDownloadService.DownloadAsync(builder.Uri, zippedFilename);
                // Each install extracts into its own temp folder, named by a unique number.
                var unzippedFolder = Path.Combine(Utility.TempPath, Utility.UniqueNumber.ToString());
                ZipUtils.ExtractZipWithExecutables(new FileInfo(zippedFilename), new DirectoryInfo(unzippedFolder));
                _fileSystemService.CopyFolder(unzippedFolder, extractPath, true);
               
                File.Delete(zippedFilename);
                Directory.Delete(unzippedFolder, true);
                // The patch must come after the copy, because the settings ini it edits comes from
                // the copied archive.
                PatchConfig(ue4ssPath);
            });
        }
        catch (Exception ex)
        {
            _logger.Error(ex,$"An error has occurred while installing UE4SS. Error: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Resolves the folder where UE4SS needs to be installed based on the chosen Ue4ssLayout.
    /// </summary>
    string ResolveUe4ssPath(string targetPath, Ue4ssLayout layout)
    {
        // Gives the folder where installed files are checked and the ini is patched. Values
        // outside the handled layouts throw ArgumentOutOfRangeException.
        switch (layout)
        {
            case Ue4ssLayout.Ue4ssFolder:
            case Ue4ssLayout.Ue4ssFolderInZip:
                return Path.Combine(targetPath, Constants.kUe4ssPath, Constants.kUe4ssSubfolder);
            case Ue4ssLayout.Default:
                return Path.Combine(targetPath, Constants.kUe4ssPath);
            default:
                throw new ArgumentOutOfRangeException(nameof(layout), layout, null);
        }
    }

    /// <summary>
    /// Gives the folder the extracted archive is copied into. For Ue4ssFolderInZip this is Win64
    /// itself, one level above the path ResolveUe4ssPath returns.
    /// </summary>
    string ResolveExtractPath(string targetPath, Ue4ssLayout layout)
    {
        switch (layout)
        {
            case Ue4ssLayout.Ue4ssFolder:
                return Path.Combine(targetPath, Constants.kUe4ssPath, Constants.kUe4ssSubfolder);
            case Ue4ssLayout.Default:
            case Ue4ssLayout.Ue4ssFolderInZip:
                return Path.Combine(targetPath, Constants.kUe4ssPath);
            default:
                throw new ArgumentOutOfRangeException(nameof(layout), layout, null);
        }
    }

    /// <summary>
    /// Check if UE4SS is installed
    /// </summary>
    /// <param name="path">Path to the Binaries/Win64 folder</param>
    /// <returns>True if UE4SS(with setting file) is installed properly, not fully equal to LuaScriptingSystem config</returns>
    public bool IsInstalled(string path)
    {
        // Starts true and is cleared by any missing file. The loop does not stop early, so every
        // name is checked.
        bool result = true;
        foreach (string ue4ssFile in Constants.Ue4ssFileNames)
        {
            var filePath = Path.Combine(path, ue4ssFile);
            if (!_fileSystemService.FileExists(filePath))
            {   
                result = false;
            }
        }
        
        //Check if Ue4ss 'Mods" folder with 'mods.txt' also exists
        var modsTextPath = Path.Combine(path, "Mods", "mods.txt");
        // UE4SS's files alone are not enough: Mods/mods.txt under the same path must exist as
        // well.
        if (!_fileSystemService.FileExists(modsTextPath))
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Patches UE4SS's installation for better integration
    /// </summary>
    /// <param name="path">Path to UE4SS settings file</param>
    public void PatchConfig(string path)
    {
        //Is only patching the settings.ini file
        var ue4SSConfigPath = Path.Combine(path, Constants.SettingsIni);
        // A missing ini only produces a warning and no exception. Without this check,
        // IniFileHandler.UpdateKey would throw FileNotFoundException.
        if (!_fileSystemService.FileExists(ue4SSConfigPath))
        {
            _logger.Warn($"UE4SS ini file was not found at {ue4SSConfigPath}; skipping patch (UE4SS will create it on first launch)");
            return;
        }

        // Must override bUseUObjectArrayCache = false
        var iniHandler = new IniFileHandler(ue4SSConfigPath);
        // UpdateKey only rewrites a bUseUObjectArrayCache line that already exists after a
        // [General] header. If there is no such line, nothing is added, and the file is written
        // back with its lines unchanged.
        iniHandler.UpdateKey("General", "bUseUObjectArrayCache", "false");
    }

    public async Task EnableMod(string modsPath, string modFolder)
    {
        var modsTxtFile = Path.Combine(modsPath, "mods.txt");
        // For a folder named MyMod, the line is "MyMod : 1" followed by a newline.
        var enableFolderLine = $"{modFolder} : 1\n";

        //This is queued cause we r modifying the same file
        await _uE4SSSerialExecutionQueue.Enqueue(() =>
        {
            // A missing mods.txt is created empty, together with its folder, so the read below
            // cannot fail for that reason.
            if (!File.Exists(modsTxtFile))
            {
                _logger.Warn($"mods.txt not found at {modsTxtFile}; creating an empty file");
                Directory.CreateDirectory(modsPath);
                File.WriteAllText(modsTxtFile, string.Empty);
            }

            string currentContent = File.ReadAllText(modsTxtFile);
            // Compares the trimmed text before the first colon with modFolder, case-sensitively. A
            // line "MyMod : 0" also counts as present, so an entry that is already listed keeps
            // its value.
            if (Array.Exists(currentContent.Split('\n'), line => line.Split(':')[0].Trim() == modFolder))
            {
                _logger.Debug($"The mod {modFolder} already exists in {modsTxtFile}");
                return Task.CompletedTask;
            }

            // New entries are put before all existing lines.
            var result = enableFolderLine + currentContent;
            File.WriteAllText(modsTxtFile, result);
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// A failure to check or delete a legacy file is only logged, so the install continues either
    /// way.
    /// </summary>
    void RemoveLegacyFiles(string path)
    {
        foreach (var legacyFile in Constants.LegacyUe4ssFiles)
        {
            var filePath = Path.Combine(path, legacyFile);
            try
            {
                if (_fileSystemService.FileExists(filePath))
                {
                    _fileSystemService.DeleteFile(filePath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed deleting legacy UE4SS file {filePath}");
            }
        }
    }
}
