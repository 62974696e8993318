/*
 * Serves the desktop layer's addon-instance operations for a game instance. These cover reading
 * installed addons and their dependencies, changing per-addon preferences, listing and deleting
 * saved-variable settings files, loading addons once per game, and addon sync group and backup
 * actions. Instances are looked up by GUID, either through GameInstanceDatabase.Instance or
 * through AddonGameInstance.GetByID, and work then happens on the addon or sync profile found
 * there. Preference setters change an addon only when the value differs, then raise an
 * instances-changed event with a reason and the updated addon info. Sync methods call the
 * instance's SyncProfile and turn its status codes into result objects with Russian user-facing
 * messages.
 */
using Dratavo.AddOns;
using Dratavo.ClientService.Models;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.AddonSync;
using Dratavo.Radium.Addons;
using Dratavo.Radium.BusinessLayer.Utility;
using Dratavo.Radium.BusinessLayer.Utility.SQLite;
using Dratavo.Radium.Contracts;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Models.GameInstances;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.Helpers;
using Dratavo.UpdaterCore.ClientHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Desktop.Adapters
{
    public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonInstanceInfo GetAddonInstance(Guid gameInstanceID, int addonID)
        {
            // FindAddonByID resolves both the instance and the addon; the found addon is then
            // turned into the info shape handed to the desktop layer.
            var gameAddon = FindAddonByID(gameInstanceID, addonID);
      
            return gameAddon.ToAddonInstanceInfo();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonInstanceInfo[] GetAddonInstances(Guid gameInstanceID, int sectionID = -1)
        {
            // An unknown GUID is logged and answered with null, not with an empty array as
            // GetSavedVariablesFiles does, so callers must check for null.
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

            if (gameInstance == null) {

                Logger.Error("GetAddonInstances gameInstance is null, guid: {0}".FormatWith(gameInstanceID), null);
                return null;

            }

            // The default of -1 means every installed addon. Any other value filters by SectionID:
            // sectionID 2 keeps only addons whose SectionID is 2, which may be none and gives an
            // empty result.
            var addons = sectionID != -1
                ? gameInstance.InstalledAddons.Where(addon => addon.SectionID == sectionID)
                : gameInstance.InstalledAddons;

            return addons.ToAddonInstanceInfos();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonInstanceDependencyInfo GetAddonInstanceDependencies(Guid gameInstanceID, int addonID)
        {
            var addonInstance = FindAddonByID(gameInstanceID, addonID);

            // A missing addon or instance yields null rather than an info object with empty
            // dependency lists.
            if (addonInstance == null) {

                return null;

            }

            // Parent IDs are copied into an array, while the exclusive child list is passed on as
            // ParentDependencyList's sibling returns it.
            var parentDependencyIDs = addonInstance.ParentDependencyList().ToArray();
            var exclusiveChildDependencyIDs = addonInstance.ExclusiveChildDependencyList();

            var info = new AddonInstanceDependencyInfo(addonID, parentDependencyIDs, exclusiveChildDependencyIDs);
            return info;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonInstancePreferredReleaseType(Guid gameInstanceID, int addonID, FileType preferredReleaseType)
        {
            // Unlike the read methods, the preference setters resolve the instance through
            // AddonGameInstance.GetByID. An unknown GUID is silently ignored, and nothing is
            // logged or reported.
            var gameInstance = AddonGameInstance.GetByID(gameInstanceID);
         
            if (gameInstance == null) {
            
                return;

            }

            var addonInstance = gameInstance.GetAddOnById(addonID);
         
            // Returning when the stored value already equals the requested one means no event is
            // raised for a no-op change. Listeners therefore only hear about real changes.
            if (addonInstance == null || addonInstance.PreferenceReleaseType == preferredReleaseType) {

                return;

            }

            // The value is assigned before the event is built, so the ToAddonInstanceInfo snapshot
            // in the event already carries the new release type. Reversing the order would publish
            // the old value.
            addonInstance.PreferenceReleaseType = preferredReleaseType;

            // The event carries the reason, the instance GUID and a one-element array, so
            // listeners can update just that addon.
            RaiseAddonInstancesChanged(AddonInstancesChangedReason.UpdatePreferenceReleaseType, gameInstance.Guid, new[] {
              
                addonInstance.ToAddonInstanceInfo()

            });

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonInstancePreferenceIsIgnored(Guid gameInstanceID, int addonID, bool shouldBeIgnored)
        {
            var gameInstance = AddonGameInstance.GetByID(gameInstanceID);
           
            if (gameInstance == null) {

                return;

            }

            var addonInstance = gameInstance.GetAddOnById(addonID);
         
            // Same guard pattern as the release-type setter: a missing addon or an unchanged
            // ignore flag ends the call without an event.
            if (addonInstance == null || addonInstance.PreferenceIsIgnored == shouldBeIgnored) {

                return;

            }

            // The flag is stored on the addon instance, and the change event that follows reports
            // it with the UpdatePreferenceIsIgnored reason.
            addonInstance.PreferenceIsIgnored = shouldBeIgnored;

            RaiseAddonInstancesChanged(AddonInstancesChangedReason.UpdatePreferenceIsIgnored, gameInstance.Guid, new[] {
               
                addonInstance.ToAddonInstanceInfo()

            });

        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonInstanceAlternateFile(Guid gameInstanceID, int addonID, bool shouldInstallSeparately)
        {
            var gameInstance = AddonGameInstance.GetByID(gameInstanceID);
          
            if (gameInstance == null) {

                return;

            }

            var addonInstance = gameInstance.GetAddOnById(addonID);
         
            // The shouldInstallSeparately argument is stored as PreferenceAlternateFile; an equal
            // current value skips both the write and the event.
            if (addonInstance == null || addonInstance.PreferenceAlternateFile == shouldInstallSeparately) {

                return;

            }

            addonInstance.PreferenceAlternateFile = shouldInstallSeparately;

            RaiseAddonInstancesChanged(AddonInstancesChangedReason.UpdatePreferenceAlternateFile, gameInstance.Guid, new[] {
                
                addonInstance.ToAddonInstanceInfo()

            });

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateAddonInstancePreferenceAutoInstallUpdates(Guid gameInstanceID, int addonID, bool shouldAutoInstallUpdates)
        {
            var gameInstance = AddonGameInstance.GetByID(gameInstanceID);
        
            if (gameInstance == null) {

                return;

            }

            var addonInstance = gameInstance.GetAddOnById(addonID);

            // The auto-install preference follows the same compare-then-set rule, so repeated
            // calls with the same value raise nothing.
            if (addonInstance == null || addonInstance.PreferenceAutoInstallUpdates == shouldAutoInstallUpdates) {
    
                return;
  
            }
          
            addonInstance.PreferenceAutoInstallUpdates = shouldAutoInstallUpdates;

            // The UpdatePreferenceAutoInstallUpdates reason lets listeners tell this change apart
            // from the other preference updates.
            RaiseAddonInstancesChanged(AddonInstancesChangedReason.UpdatePreferenceAutoInstallUpdates, gameInstance.Guid, new[] {
               
                addonInstance.ToAddonInstanceInfo()

            });

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteSavedVariables(Guid gameInstanceID, int addonID)
        {
            // Missing instance or addon makes this a silent no-op with no return value to signal
            // it.
            var gameInstance = AddonGameInstance.GetByID(gameInstanceID);
        
            if (gameInstance == null) {

                return;

            }

            var addonInstance = gameInstance.GetAddOnById(addonID);

            if (addonInstance == null) {
          
                return;

            }

            // No change event is raised here, unlike the preference setters; the deletion itself
            // is left to the addon instance.
            addonInstance.DeleteSavedVariables();
        
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteSavedVariablesByFilenames(Guid gameInstanceID, string[] fileNames)
        {
            var gameInstance = AddonGameInstance.GetByID(gameInstanceID);

            // Game is required because the files to delete are located by the game's
            // GetModuleSettingsFiles against the instance's install path.
            if (gameInstance == null || gameInstance.Game == null) {

                return;

            }

            // Each requested name may match several settings files, and every match is deleted.
            foreach (var fileName in fileNames) {

                var settingFiles = gameInstance.Game.GetModuleSettingsFiles(gameInstance.InstallPath, fileName);
                
                foreach (var fileInfo in settingFiles) {

                    // Each deletion is wrapped on its own, so one failing file is logged and the
                    // loop goes on with the remaining files and names. The caller gets no
                    // indication of which deletions failed.
                    try {

                        fileInfo.Delete();

                    }
                    catch (Exception exception) {

                        Logger.Error("Exception deleting saved variables.", exception);

                    }

                }

            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSavedVariableFileInfo[] GetSavedVariablesFiles(Guid gameInstanceID)
        {
            // Resolved through GameInstanceDatabase; an unknown GUID yields an empty array rather
            // than null.
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);

            if (gameInstance == null) {

                return new AddonSavedVariableFileInfo[0];

            }

            // GetAllSettingsFiles is called with true, and DistinctBy on the file name keeps the
            // first file per name. A name found in several places is therefore listed once,
            // represented by its first match.
            var savedVariableFiles = gameInstance.Game.GetAllSettingsFiles(gameInstance.InstallPath, true).DistinctBy(file => file.Name).ToArray();
            
            // Each distinct file is mapped on its own, and every one searches the full installed
            // addon list.
            return savedVariableFiles.Select(file => MapSavedVariablesFileToInfo(gameInstance, file)).ToArray();

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AddonSavedVariableFileInfo MapSavedVariablesFileToInfo(IGameInstance gameInstance, FileInfo file)
        {
            // The name without extension is the matching key, so a file MyAddon.lua is matched
            // under MyAddon.
            var fileName = Path.GetFileNameWithoutExtension(file.FullName);
            // An addon matches when its name equals the key ignoring case. It also matches when
            // any alternate has a non-blank AlternateFileName that equals the key once ".toc" is
            // removed, or any alternate file name starts with the key. For MyAddon, an alternate
            // MyAddon.toc matches, and so does an alternate file MyAddonOptions.lua through the
            // prefix rule.
            var addons = gameInstance.InstalledAddons
                .Where(item => (item.Name().ToUpperInvariant() == fileName.ToUpperInvariant() ||
                    item.Alternates.Any(alt =>
                        (!string.IsNullOrWhiteSpace(alt.AlternateFileName) && alt.AlternateFileName.Replace(".toc", "")
                            .Equals(fileName, StringComparison.InvariantCultureIgnoreCase)) ||
                        alt.Files.Any(af => af.FileName.StartsWith(fileName, StringComparison.InvariantCultureIgnoreCase)))))
                .ToArray();
            // The path is built under the first section's directory and is only used to test
            // whether a folder named after the settings file exists.
            var addonFileName = Path.Combine(gameInstance.Sections[0].Directory.FullName, fileName);

            // The file name key is passed as the name for an unmanaged entry, while the combined
            // path drives the folder check.
            var relatedAddons = GetRelatedAddonsInfo(addons, addonFileName, fileName);

            // The display label is derived from the related-addon list together with the original
            // file name key.
            var addonName = GetFirstRelatedAddonName(relatedAddons, fileName);
            
            return new AddonSavedVariableFileInfo(file, addonName, relatedAddons);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static RelatedAddonInfo[] GetRelatedAddonsInfo(AddonInstance[] addonInstanceList, string fileName, string addonName)
        {
            // Any matched addon makes the whole result Managed, one entry per match in match
            // order, and the folder check is skipped.
            if(addonInstanceList.Length > 0){
                
                return addonInstanceList.Select(addonInstance => new RelatedAddonInfo(addonInstance.Name(), RelatedAddonType.Managed)).ToArray();
                
            }

            // With no matching installed addon, an existing folder of the same name marks the file
            // as belonging to an unmanaged addon named after the file.
            if (Directory.Exists(fileName))
            {

                return new [] { new RelatedAddonInfo(addonName, RelatedAddonType.Unmanaged) };

            }
            // Otherwise a single Unused entry with a fixed Russian placeholder name is returned,
            // so the result is never empty.
            return new[] { new RelatedAddonInfo("Не в файле", RelatedAddonType.Unused) };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFirstRelatedAddonName(RelatedAddonInfo[] addons, string originalSavedVariablesName)
        {
            // The last entry is taken. GetRelatedAddonsInfo always returns at least one element,
            // so Last does not throw here. With several managed matches, the last matched addon's
            // name is the one shown.
            var firstAddon = addons.Last();

            // The label prefix depends on the entry type, and names are lowercased. A managed
            // addon MyAddon gives the Russian "in use" prefix plus myaddon, while Unused gives
            // only its prefix.
            switch (firstAddon.Type){
                
                case RelatedAddonType.Unmanaged:
                // For unmanaged files the label uses the settings file key, since no installed
                // addon supplies a name.
                return "(Неуправляемые) " + originalSavedVariablesName.ToLowerInvariant();
                
                case RelatedAddonType.Unused:
                return "(Неиспользованные)";

                default:
                return "(Задействованные) " + firstAddon.Name.ToLowerInvariant();
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EnsureAddons(int gameID)
        {
            // AKCYn8aqyr holds a bool per game ID. A game already marked true returns false at
            // once without refreshing, so only the first call per game triggers work.
            var alreadyInit = false;
            
            if (AKCYn8aqyr.TryGetValue(gameID, out alreadyInit) && alreadyInit)
                return false;
                
            // The mark is set before RefreshAddons runs, so a second call for the same game
            // arriving later is turned away even if the refresh has not finished or has failed.
            AKCYn8aqyr[gameID] = true;
            RefreshAddons(gameID, false);
            // True tells the caller that this call started the refresh.
            return true;
        }
      
        #region AddonSync

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncJoinGroupResult AddonSyncCreateGroup(Guid gameInstanceID, string profileName)
        {
            // A null return means the instance was not found, which is distinct from a Failure
            // result.
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null)
                return null;

            var result = gameInstance.SyncProfile.CreateGroup(profileName);

            // Success returns a fresh snapshot of the sync profile, and IncompleteForm is reported
            // as an invalid group name. Any other status wraps the service message in the
            // localized failure format.
            switch (result.Status)
            {
                case ServiceResponseStatus.Success:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Success
                        ),
                        gameInstance.SyncProfile.ToAddonSyncProfileInfo()
                    );
                case ServiceResponseStatus.IncompleteForm:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Failure,
                            "Неверное имя группы"
                        ),
                        null
                    );
                default:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Failure,
                            Dratavo.FenlaLia.Localization.Properties.LocalizationFacade.AppFailureOperationFormat.FormatWith(result.Message)
                        ),
                        null
                    );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncJoinGroupResult AddonSyncJoinGroup(Guid gameInstanceID, int groupID, bool pullFromServer = true)
        {
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null)
                return null;

            // The group ID and pullFromServer are passed through, with false as the fixed second
            // argument.
            var result = gameInstance.SyncProfile.JoinGroup(groupID,false, pullFromServer);

            // Success returns the joined profile. AlreadyExists means the instance already has a
            // sync profile, and NotFound means the group ID is unknown; neither returns profile
            // info.
            switch (result.Status)
            {
                case ServiceResponseStatus.Success:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Success
                        ),
                        gameInstance.SyncProfile.ToAddonSyncProfileInfo()
                    );
                case ServiceResponseStatus.AlreadyExists:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Failure,
                            "У вас уже есть профиль синхронизации"
                        ),
                        null
                    );
                case ServiceResponseStatus.NotFound:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Failure,
                            "Указанная группа не найдена!"
                        ),
                        null
                    );
                default:
                    return new AddonSyncJoinGroupResult(
                        new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Failure,
                            Dratavo.FenlaLia.Localization.Properties.LocalizationFacade.AppFailureOperationFormat.FormatWith(result.Message)
                        ),
                        null
                    );
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncMethodResult AddonSyncLeaveGroup(Guid gameInstanceID)
        {
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null)
                return null;

            // Leaving returns a bare method result without a profile snapshot, so callers must
            // refresh profile data themselves.
            var result = gameInstance.SyncProfile.LeaveGroup();

            // PermissionsError reports missing rights. NotMember is shown with the same
            // group-not-found text used by AddonSyncJoinGroup.
            switch (result.Status)
            {
                case ServiceResponseStatus.Success:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Success
                    );
                case ServiceResponseStatus.PermissionsError:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "У вас нет прав для этого действия"
                    );
                case ServiceResponseStatus.NotMember:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Указанная группа не найдена!"
                    );
                default:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        Dratavo.FenlaLia.Localization.Properties.LocalizationFacade.AppFailureOperationFormat.FormatWith(result.Message)
                    );
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncGroupInfo[] AddonSyncGetGroupsByGame(int gameID)
        {
            // The sync manager's synced game instances for the game ID are converted straight into
            // group infos, without looking up any single instance.
            var gameInstanceGuid = BaseSingleton<SyncManager>.Instance.GetSyncedGameInstancesByGame(gameID);
            return gameInstanceGuid.ToAddonSyncGroupInfos();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncMethodResult AddonSyncRemoveComputer(Guid gameInstanceID, string syncedComputerInstanceGuid)
        {
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            // Removal needs the instance, its sync profile and the synced computer list; if any is
            // missing, the method returns null.
            if (gameInstance == null
                || gameInstance.SyncProfile == null
                || gameInstance.SyncProfile.SyncedComputers == null)
                return null;

            // The computer is matched by InstanceGuid equality with the given string. No match
            // returns null rather than a Failure result.
            var computerToRemove = gameInstance.SyncProfile.SyncedComputers.FirstOrDefault(computer => computer.InstanceGuid.Equals(syncedComputerInstanceGuid));
            if (computerToRemove == null) {

                return null;

            }
            
            // Both the matched computer's ID and its instance GUID are passed, and only Success
            // counts as success.
            var removeGroupResponse = gameInstance.SyncProfile.RemoveGroup(computerToRemove.ComputerID, computerToRemove.InstanceGuid);

            switch (removeGroupResponse.Status)
            {
                case ServiceResponseStatus.Success:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Success
                    );
                default:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        Dratavo.FenlaLia.Localization.Properties.LocalizationFacade.AppFailureOperationFormat.FormatWith(
                            removeGroupResponse.Message
                        )
                    );
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncMethodResult AddonSyncSaveBackup(Guid gameInstanceID)
        {
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            // Uses the same three-part guard as computer removal, so a profile without a synced
            // computer list gives null.
            if (gameInstance == null
                || gameInstance.SyncProfile == null
                || gameInstance.SyncProfile.SyncedComputers == null)
                return null;

            var saveResult = gameInstance.SyncProfile.SaveBackup();
            
            // NothingChanged and NeedRestore come back as Warning, not Failure. For NeedRestore
            // the message tells the user either to restore or to save the backup again to keep
            // local changes.
            switch (saveResult)
            {
                case SaveBackupResult.Success:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Success,
                        "Бэкап был успешно создан!"
                    );
                case SaveBackupResult.NothingChanged:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Warning,
                        "Аддоны не изменились с послендей синхронизации. Необходимости в бэкапе нет!"
                    );
                case SaveBackupResult.NeedRestore:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Warning,
                        "У вас есть аддоны, которые устарели, но имеются локальные изменения!\nВыполните восстановление бэкапа или продолжите сохранение бэкапа если хотите сохранить свои изменения."
                    );
                // Any other save outcome is a generic failure asking the user to contact support
                // if it repeats.
                default:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Не удалось создать бэкап!\nВ случае повторного повторения ошибки сообщите пожалуйста в поддержку."
                    );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncMethodResult AddonSyncRestoreBackup(Guid gameInstanceID)
        {
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null
                || gameInstance.SyncProfile == null
                || gameInstance.SyncProfile.SyncedComputers == null)
                return null;
            
            // The restore result enum has its own cases, separate from ServiceResponseStatus, and
            // each is mapped to a message here.
            var backupRestore = gameInstance.SyncProfile.RestoreBackup();

            switch (backupRestore)
            {
                case ERestoreBackupResult.Successful:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Success,
                        "Ваша резервная копия аддонов была восстановлена!"
                    );
                // NoChangedDetected is a warning that points the user to applying a snapshot as a
                // forced restore.
                case ERestoreBackupResult.NoChangedDetected:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Warning,
                        "Записей об изменениях с последней резервной копии не было обнаружено.\nВы можете принудительно восстановить резервную копию используя функцию 'Применить снимок'."
                    );
                case ERestoreBackupResult.DownloadFailed:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Не удалось получить доступ к резервной копии. Попробуйте снова"
                    );
                case ERestoreBackupResult.DestinationNotFound:
                    // The message names the settings profile's root folder. When there is no
                    // profile or settings profile, the path shown falls back to an empty string.
                    var targetPath = (gameInstance.SyncProfile == null || gameInstance.SyncProfile.AddonSettingsProfile == null) ? string.Empty : gameInstance.SyncProfile.AddonSettingsProfile.RootFolder.FullName;
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Не удалось сгенерировать резервную копию в {0}\nДальнейшая попытка будет невозможна до тех пор пока не будет исправлена ошибка.".FormatWith(targetPath));
                default:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Не удалось восстановить резервную копию. Убедитесь что игра закрыта и попробуйте снова"
                    );
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddonSyncMethodResult AddonSyncApplySnapshot(Guid gameInstanceID)
        {
            var gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null
                || gameInstance.SyncProfile == null
                || gameInstance.SyncProfile.SyncedComputers == null)
                return null;
            
            // Applying a snapshot goes through the same guarded sync profile as backup and
            // restore.
            var applySnapshotResult = gameInstance.SyncProfile.ApplySnapshot();

            // Successful returns a bare success. HasPendingTransactions reports that sync was
            // cancelled over unapplied transaction documents, NotReady asks the user to wait for
            // the addon list, and anything else is a generic failure.
            switch (applySnapshotResult)
            {
                case EAddonSyncResult.Successful:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Success
                    );
                case EAddonSyncResult.HasPendingTransactions:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Остались не применённые документы транзакций.\nСинхронизация была отменена."
                    );
                case EAddonSyncResult.NotReady:
                        return new AddonSyncMethodResult(
                            AddonSyncMethodResultType.Failure,
                            "Список аддонов не загружен. Подождите немного и попробуйте снова."
                        );
                default:
                    return new AddonSyncMethodResult(
                        AddonSyncMethodResultType.Failure,
                        "Возникла ошибка во время применения снимка. Убедитесь что игра закрыта и попробуйте снова"
                    );
            }
        }

        #endregion
    }
}
