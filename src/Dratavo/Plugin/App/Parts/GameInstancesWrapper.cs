/*
 * Exposes the game instance database singleton to the app layer: it lists and filters instances as
 * model arrays, and looks up single instances by GUID string to refresh, launch, repair or edit
 * them. Every lookup parses the string with `new Guid`, so a malformed string throws
 * `FormatException` and a null string throws `ArgumentNullException` before the database is
 * queried. `Initialize` hands the priority settings and the delegate passed to the constructor to
 * the database. Missing instances are reported by throwing, except in `RepairFolderPermissions`,
 * which reports them through its return value and callback.
 */
using System;
using System.Linq;
using Dratavo.Logging;
using Dratavo.Plugin.App.Models;
using Dratavo.Radium;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Global;
using Dratavo.Radium.Games;
using Newtonsoft.Json;

namespace Dratavo.Plugin.App.Parts
{
    internal class GameInstancesWrapper : BaseWrapper
    {
        /// <summary>
        /// Held from construction and passed to the database in `Initialize`.
        /// </summary>
        private readonly IGameInstanceDatabaseDelegate _delegate;

        public GameInstancesWrapper(GarreVikWrapper appWrapper, IGameInstanceDatabaseDelegate delegate_)
            : base(appWrapper)
        {
            _delegate = delegate_;
        }

        public void Initialize(PrioritySettings settings)
        {
            GameInstanceDatabase.Instance.Initialize(settings, _delegate);
        }

        /// <summary>
        /// A `gameId` of -1 returns every instance. Any other value keeps only instances whose
        /// `Game` is non-null and matches, so `gameId` 5 returns just the instances of game 5, and
        /// instances without a game are never returned by a filtered call.
        /// </summary>
        public GameInstanceModel[] GetGameInstances(int gameId = -1)
        {
            return (gameId == -1)
                ? GameInstanceDatabase.Instance.Collection.Values.ToGameInstanceModels()
                : GameInstanceDatabase.Instance.Collection.Values
                    .Where(g => g.Game != null && g.Game.Id == gameId)
                    .ToGameInstanceModels();
        }

        /// <summary>
        /// Runs the same query as `GetGameInstances` and returns the same result.
        /// </summary>
        public GameInstanceModel[] GetGameInstancesSync(int gameId = -1)
        {
            return (gameId == -1)
                ? GameInstanceDatabase.Instance.Collection.Values.ToGameInstanceModels()
                : GameInstanceDatabase.Instance.Collection.Values
                    .Where(g => g.Game != null && g.Game.Id == gameId)
                    .ToGameInstanceModels();
        }

        public bool RefreshGameInstance(string guid)
        {
            // Reports a missing instance by throwing, so the method never returns false.
            IGameInstance instance = GameInstanceDatabase.Instance.GetByGuid(new System.Guid(guid));
            if (instance == null)
            {
                Logger.Error("RefreshGameInstance: Instance " + guid + " not found in DB.");
                throw new Exception("Instance " + guid + " not found in DB.");
            }
            // The instance runs the update check; true is returned once this call comes back.
            instance.CheckForUpdates(false);
            return true;
        }

        public bool LaunchGameInstance(string guid)
        {
            IGameInstance instance = GameInstanceDatabase.Instance.GetByGuid(new System.Guid(guid));
            // An instance whose `GameTypeID` is 432 is rejected with the same log line and
            // exception as a missing one.
            if (instance == null || instance.GameTypeID == 432)
            {
                Logger.Error("LaunchGameInstance: Instance " + guid + " not found in DB.");
                throw new Exception("Instance " + guid + " not found in DB..");
            }
            return instance.LaunchGame();
        }

        public GameInstanceModel[] GetGameInstancesByGuid(string[] guids)
        {
            // Matching compares against `Guid.ToString()`, which yields the lowercase hyphenated
            // form, so uppercase or braced strings in `guids` match nothing. Results follow
            // collection order, not request order, and duplicate entries in `guids` add nothing. A
            // null `guids` array makes `Contains` throw.
            return GameInstanceDatabase.Instance.Collection.Values
                .Where(i => guids.Contains(i.Guid.ToString()))
                .ToGameInstanceModels();
        }

        /// <summary>
        /// Same filter as `GetGameInstances`, including -1 meaning all instances.
        /// </summary>
        public GameInstanceModel[] GetGameInstancesByGame(int gameId)
        {
            return (gameId == -1)
                ? GameInstanceDatabase.Instance.Collection.Values.ToGameInstanceModels()
                : GameInstanceDatabase.Instance.Collection.Values
                    .Where(g => g.Game != null && g.Game.Id == gameId)
                    .ToGameInstanceModels();
        }

        /// <summary>
        /// The return value says only whether the instance was found. The outcome of the repair
        /// itself arrives through `callback`, which may be null.
        /// </summary>
        public bool RepairFolderPermissions(string guid, Action<bool, string> callback = null)
        {
            IGameInstance instance = GameInstanceDatabase.Instance.GetByGuid(new System.Guid(guid));
            if (instance == null)
            {
                if (callback != null) callback(false, ("Game instance " + guid + " not found in database."));
                return false;
            }

            // The callback is wrapped so that a null caller callback is simply skipped when the
            // repair reports back.
            instance.RepairFolderPermissions((bool success, string error) =>
            {
                if (callback != null) callback(success, error);
            });
            return true;
        }

        /// <summary>
        /// Applies a partial update. Null or empty strings and null optional flags leave that
        /// property as it is, so this method cannot clear the name or path to empty.
        /// </summary>
        public bool UpdateGameInstanceProperties(UpdateGameInstancePropertiesRequest request)
        {
            try
            {
                var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(request.GameInstanceGuid));
                if (instance == null)
                {
                    throw new Exception($"Game instance '{request.GameInstanceGuid}' not found in database.");
                }

                if (!string.IsNullOrEmpty(request.Name))
                {
                    instance.Name = request.Name;
                    // The flag records that the user chose this name, and it is set only when a
                    // non-empty name arrives.
                    instance.WasNameManuallyChanged = true;
                }

                if (!string.IsNullOrEmpty(request.Path))
                {
                    instance.InstallPath = request.Path;
                }

                if (request.IsEnabled != null)
                {
                    instance.IsEnabled = (bool)request.IsEnabled;
                }

                if (request.PreferredReleaseType != null)
                {
                    instance.PreferenceReleaseType = request.PreferredReleaseType.Value;
                }

                if (request.ShouldAutoInstallUpdates != null)
                {
                    instance.PreferenceAutoInstallUpdates = (bool)request.ShouldAutoInstallUpdates;
                }

                if (request.ShouldDeleteLibraries != null)
                {
                    instance.PreferenceQuickDeleteLibraries = (bool)request.ShouldDeleteLibraries;
                }

                if (request.ShouldDeleteSavedVariables != null)
                {
                    instance.PreferenceDeleteSavedVariables = (bool)request.ShouldDeleteSavedVariables;
                }

                if (request.ShouldInstallSeparately != null)
                {
                    instance.PreferenceAlternateFile = (bool)request.ShouldInstallSeparately;
                }

                if (request.ShouldProcessFileCommands != null)
                {
                    instance.PreferenceProcessFileCommands = (bool)request.ShouldProcessFileCommands;
                }

                // All changed properties are written in one save, after every field has been
                // applied.
                instance.SaveToDisk();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "UpdateGameInstanceProperties error");
                // Failures, including a missing instance or a bad GUID string, are logged here and
                // then reach the caller as exceptions rather than as a false result.
                throw e;
            }
        }

        /// <summary>
        /// Resets the release type, auto-install and alternate-file preferences on every installed
        /// addon of the instance. The ignored preference is left untouched.
        /// </summary>
        public void ResetChildAddonPreferences(string gameInstanceGuid)
        {
            try
            {
                var instance = GameInstanceDatabase.Instance.GetByGuid(new Guid(gameInstanceGuid));
                if (instance == null)
                {
                    throw new Exception($"Game instance '{gameInstanceGuid}' not found in database.");
                }

                foreach (var addonInstance in instance.InstalledAddons)
                {
                    // Each addon's three resets are grouped inside its own `BeginChanges` scope.
                    using (addonInstance.BeginChanges())
                    {
                        addonInstance.ResetPreferenceReleaseType();
                        addonInstance.ResetPreferenceAutoInstallUpdates();
                        addonInstance.ResetPreferenceAlternateFile();
                    }
                }

                // The instance is saved once, after all of its addons have been reset.
                instance.SaveToDisk();
            }
            catch (Exception e)
            {
                Logger.Error(e, "ResetChildAddonPreferences error");
                throw e;
            }
        }
    }
}
