/*
 * Deletes old Minecraft instance backups from the backup root. Given an instance, it keeps only
 * that instance's newest backups. Given none, it first deletes folders that point at no current
 * instance and then trims every known instance. Backups are matched to instances by the
 * InstallPath stored in each folder's minecraftinstance.json, and ordered by the timestamp that
 * BackupFolderNameParser reads from the folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Common.IO;
using Dratavo.Games.Minecraft.Modpack.Backup;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Domain.Operation;
using Dratavo.Logging;

namespace Dratavo.Games.Minecraft.InstallTasks {
  public class TrimBackupsInstallTask : BaseInstallTask {
    private readonly MinecraftGameInstance _instance;
    private readonly IGameInstanceRepository _gameInstanceRepository;
    private readonly ILogger _logger;
    private readonly int _instancesToKeep;
    private readonly BackupFolderNameParser _backupFolderNameParser;

    public delegate TrimBackupsInstallTask Factory(IInstallTask root, int instancesToKeep, MinecraftGameInstance instance = null,
      ProgressReportType reportsStatus = ProgressReportType.None);

    public TrimBackupsInstallTask(ILogger logger,
      IGameInstanceRepository gameInstanceRepository,
      BackupFolderNameParser backupFolderNameParser,
      IInstallTask root,
      int instancesToKeep,
      MinecraftGameInstance instance = null,
      ProgressReportType reportsStatus = ProgressReportType.None) : base(root, null, reportsStatus) {
      _logger = logger;
      _instance = instance;
      _gameInstanceRepository = gameInstanceRepository;
      _backupFolderNameParser = backupFolderNameParser;
      _instancesToKeep = instancesToKeep;
    }

    protected override Task<object> OnRunAsync() {
      if (_instance == null) {
        TrimBackups();
      }
      else {
        TrimBackups(_instance);
      }

      return Task.FromResult<object>(null);
    }

    /// <summary>
    /// A missing backup root means there is nothing to trim, so neither pass runs.
    /// </summary>
    private void TrimBackups() {
      var backupRoot = new DirectoryInfo(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.BackupRoot));
      if (!backupRoot.Exists) {
        return;
      }

      TrimInvalidBackups(backupRoot);
      var allInstances = _gameInstanceRepository.GetAllOfType<MinecraftGameInstance>();
      foreach (var instance in allInstances) {
        TrimBackups(instance);
      }
    }

    /// <summary>
    /// Folders without minecraftinstance.json are deleted, as are folders whose stored InstallPath
    /// matches no current instance. A manifest that LoadInstance cannot read yields null, and that
    /// folder is kept.
    /// </summary>
    private void TrimInvalidBackups(DirectoryInfo backupRoot) {
      var toDelete = new List<DirectoryInfo>();
      SetStatus("Finding extra backup folders...", "Finding backup folders...");
      foreach (var folder in backupRoot.EnumerateDirectories()) {
        var manifest = new FileInfo(Path.Combine(folder.FullName, "minecraftinstance.json"));
        if (!manifest.Exists) {
          toDelete.Add(folder);
        }
        else {
          try {
            var backupInstance = LoadInstance(manifest);
            if (backupInstance == null) {
              continue;
            }

            if (_gameInstanceRepository.GetAllOfType<MinecraftGameInstance>().Count(i => i.InstallPath == backupInstance.InstallPath) != 0) {
              continue;
            }

            toDelete.Add(folder);
          }
          catch (Newtonsoft.Json.JsonException) {
            toDelete.Add(folder);
          }
        }
      }

      // Deletion waits until enumeration has finished, so no folder is removed while
      // EnumerateDirectories is still walking the root.
      DeleteBackups(toDelete);
    }

    private void TrimBackups(MinecraftGameInstance instance) {
      var folders = GetBackupsForInstance(instance);
      if (folders == null) {
        return;
      }

      // Folders arrive newest first, so Take keeps the newest _instancesToKeep. For example,
      // keeping 2 of backups stamped 30, 20 and 10 deletes only the one stamped 10.
      var backups = folders.Take(_instancesToKeep);

      var toDelete = folders.Except(backups);
      DeleteBackups(toDelete);
    }

    private void DeleteBackups(IEnumerable<DirectoryInfo> toDelete) {
      foreach (var deleteTarget in toDelete.Where(deleteTarget => deleteTarget.Exists)) {
        var status = $"Deleting {deleteTarget.Name}...";
        SetStatus(status, status);
        // Read-only attributes are cleared first so that the recursive Directory.Delete can remove
        // read-only files.
        PathEx.RemoveDirReadonlyAttribute(deleteTarget);
        Directory.Delete(deleteTarget.FullName, true);
      }
    }

    private List<DirectoryInfo> GetBackupsForInstance(MinecraftGameInstance instance) {
      var backupRoot = new DirectoryInfo(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.BackupRoot));
      if (!backupRoot.Exists) {
        return null;
      }

      // Only the top level of each folder is searched for minecraftinstance.json, and folders
      // without one are dropped before any file is read.
      var allFolders = backupRoot.EnumerateDirectories()
        .Where(folder => folder.Exists)
        .Select(folder => new {
          folder,
          profilePath = folder.EnumerateFiles("minecraftinstance.json", SearchOption.TopDirectoryOnly)
            .FirstOrDefault()
        });

      var matchedFolders = allFolders.Where(a => a.profilePath != null)
        .Select(a => new { a, backupInstance = LoadInstance(a.profilePath) })
        .Where(a => a.backupInstance != null && a.backupInstance.InstallPath == instance.InstallPath);
      var sortFolders = matchedFolders.Select(a => new {
        a,
        sortTime = _backupFolderNameParser.GetBackupTimestamp(a.a.folder)
      });
      // Sorts newest timestamp first, with the folder name breaking ties so the order is stable
      // when two backups share a timestamp.
      var backups = sortFolders.OrderByDescending(a => a.sortTime).ThenBy(a => a.a.a.folder.Name).Select(a => a.a.a.folder)
        .ToList();
      return backups;
    }

    /// <summary>
    /// Errors are logged and turned into null, which every caller treats as a folder to leave
    /// alone.
    /// </summary>
    private MinecraftGameInstance LoadInstance(FileInfo file) {
      try {
        return MinecraftGameInstance.DeserializeFromFile(file);
      }
      catch (System.Exception e) {
        _logger.Error(e, $"Failed to load instance from file {file.FullName}. Will not trim this backup.");
        return null;
      }
    }
  }
}
