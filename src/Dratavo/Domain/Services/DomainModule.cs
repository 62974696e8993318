/*
 * Registers the domain services with Autofac and keeps application settings in memory.
 * SettingsRepository is filled through Initialize and exposes global settings sections as
 * pass-through properties. It holds per-game settings in an array that readers scan without
 * locking, while UpsertGameSettings swaps in a rebuilt array under a lock. Initialize must run
 * before game settings are read or upserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Dratavo.Domain.Services.Operation;
using Dratavo.Domain.Services.Projects;
using Dratavo.Domain.Services.Projects.Enabler;
using Dratavo.Domain.Services.Projects.Files;
using Dratavo.TechService.Projects.Files;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Projects.Processing;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Global;
using Dratavo.Domain.Operation;

namespace Dratavo.Domain.Services
{
  public class DomainModule : Module
  {
    /// <summary>
    /// Every registration uses SingleInstance, so each interface resolves to one instance shared
    /// across the container. IProjectEnablerService and IProjectEnabler are registered separately,
    /// so each can be resolved on its own.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<ProjectPrerequisitesService>().As<IProjectPrerequisitesService>().SingleInstance();
      builder.RegisterType<GameSpecificationsService>().As<IGameSpecificationsService>().SingleInstance();
      builder.RegisterType<ProjectInstallOperationHooks>().As<IProjectInstallOperationHooks>().SingleInstance();
      builder.RegisterType<ProjectFileService>().As<IProjectFileService>().SingleInstance();
      builder.RegisterType<CancellationService>().As<ICancellationService>().SingleInstance();
      builder.RegisterType<ProjectOperationStartupService>().As<IProjectOperationStartupService>().SingleInstance();
      builder.RegisterType<SettingsRepository>().As<ISettingsRepository>().SingleInstance();
      builder.RegisterType<InstalledProjectEventProcessor>().As<IInstalledProjectEventProcessor>().SingleInstance();
      builder.RegisterType<ProjectEnableService>().As<IProjectEnablerService>().SingleInstance();
      builder.RegisterType<ProjectEnabler>().As<IProjectEnabler>().SingleInstance();
      builder.RegisterType<ModpackNameSanitizer>().As<IModpackNameSanitizer>().SingleInstance();
    }
  }

  /// <summary>
  /// The global properties return null until Initialize has set GlobalSettings, because each one
  /// reads through the null-conditional operator.
  /// </summary>
  internal class SettingsRepository : ISettingsRepository
  {
    private readonly object _gameSettingsLock = new object();

    /// <summary>
    /// Writers never change this array in place; they assign a new one. A lock-free reader
    /// therefore sees either the complete old set or the complete new set.
    /// </summary>
    private volatile GameSettings[] _gameSettings;
    private GlobalSettings GlobalSettings { get; set; }
    private AdvancedSettings _advancedSettings;

    public CommunicationSettings CommunicationSettings => GlobalSettings?.CommunicationSettings;
    public PhasingSettings PhasingSettings => GlobalSettings?.Phasing;
    public AppProperties AppProperties => GlobalSettings?.AppProperties;
    public AdvancedSettings AdvancedSettings {
      get {
        // When no advanced settings were stored, each read builds a new default object, and that
        // fallback is not kept.
        return _advancedSettings ?? new AdvancedSettings((ushort)1, (ushort)2);
      }
      set {
        _advancedSettings = value;
      }
    }
    public CacheSettings CacheSettings => GlobalSettings?.Cache;
    public bool? SendModpackStats => GlobalSettings?.SendModpackStats;
    public DateTime? LastModpackStatsEventDate => GlobalSettings?.LastModpackStatsEventDate;

    #region Initialize

    /// <summary>
    /// globalSettings must not be null, because its Advanced property is read directly. A null
    /// gameSettings leaves the array null, and later reads or upserts then throw.
    /// </summary>
    public void Initialize(GlobalSettings globalSettings, IEnumerable<GameSettings> gameSettings)
    {
      GlobalSettings = globalSettings;
      AdvancedSettings = globalSettings.Advanced;

      _gameSettings = gameSettings?.ToArray();
    }

    #endregion

    #region Application Settings

    /// <summary>
    /// Scans the array linearly and returns null when no entry has the given GameID. If the array
    /// is still null, FirstOrDefault throws ArgumentNullException.
    /// </summary>
    public GameSettings GetGameSettings(int gameID) => _gameSettings.FirstOrDefault(settings => settings.GameID == gameID);

    public void UpsertGameSettings(IEnumerable<GameSettings> gameSettings)
    {
      lock (_gameSettingsLock)
      {
        var currentSettings = _gameSettings ?? throw new InvalidOperationException("Game settings are not initialized");

        // Duplicates within one call are collapsed so the last entry per GameID wins, and GroupBy
        // keeps groups in order of first appearance. For example, current [1, 2, 3] with input
        // [2a, 4, 2b] gives [2b, 4], and the new array is [1, 3, 2b, 4].
        var deduplicatedUpsertedSettings = gameSettings
            .GroupBy(settings => settings.GameID)
            .Select(group => group.Last())
            .ToArray();

        var upsertedIds = new HashSet<int>(deduplicatedUpsertedSettings.Select(settings => settings.GameID));
        // Replaced entries are dropped before the upserted ones are appended, so no GameID appears
        // twice. The array is fully built before the single assignment publishes it.
        _gameSettings = currentSettings
            .Where(settings => !upsertedIds.Contains(settings.GameID))
            .Concat(deduplicatedUpsertedSettings)
            .ToArray();
      }
    }

    #endregion
  }
}
