/*
 * Converts sync domain objects (profiles, synced game instances and synced computers) into
 * desktop-service models. Each single-item converter returns null for null input. Each collection
 * converter returns null for a null sequence and drops null items, so a returned array never holds
 * nulls. The profile converter reads flags, preferences and display dates from the profile itself.
 * It reads the instance id, name, backup date and computer list from the optional synced game
 * instance, and maps that list through the computer converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenlaLia.Contract.Games.Sync;
using Dratavo.Domain.ModSync;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Models;

namespace Dratavo.Radium.DesktopService.Features.Mods.Extensions
{
    public static class AddonSyncExtensions
    {

        public static AddonSyncProfileModel ToAddonSyncProfileModel(this ISyncProfile profile)
        {
            if (profile == null)
                return null;

            var syncedGameInstance = profile.SyncedGameInstance;

            // With no synced instance, the id falls back to 0 while the name stays null, so
            // consumers must handle both defaults.
            var instanceId = syncedGameInstance?.InstanceId ?? 0;
            var instanceName = syncedGameInstance?.InstanceName;

            var isReady = profile.IsReady;
            var isConfigured = profile.IsConfigured;
            var isBackupConfigured = profile.IsBackupConfigured;
            var autoDelete = profile.PreferenceAutoDelete;
            var autoSync = profile.PreferenceAutoSync;
            var backupSavedVariables = profile.PreferenceBackupSavedVariables;
            var enabled = profile.PreferenceEnabled;

            // Any negative millisecond value is clamped to 0, so a pre-epoch date reaches the
            // model as 0 (for example -5 becomes 0).
            var lastSyncDate = Math.Max(profile.LastSyncDate.ToUnixMs(), 0);
            var displaySyncDate = profile.DisplayLastSyncDate;

            // The backup date is read from the synced instance, not the profile, and it is also
            // clamped at 0; with no instance it is 0.
            var lastBackupDate = syncedGameInstance != null ? Math.Max(syncedGameInstance.LastBackupDate.ToUnixMs(), 0) : 0;
            var displayBackupDate = profile.DisplayLastBackupDate;

            // This stays null, not an empty array, when either the instance or its Computers is
            // null.
            var computers = syncedGameInstance?.Computers?.ToAddonSyncComputerModels();

            return new AddonSyncProfileModel(
                profile.GameInstanceGuid,
                instanceId,
                instanceName,
                isReady,
                isConfigured,
                isBackupConfigured,
                autoDelete,
                autoSync,
                backupSavedVariables,
                enabled,
                lastSyncDate,
                displaySyncDate,
                lastBackupDate,
                displayBackupDate,
                computers
            );
        }

        public static AddonSyncGroupModel ToAddonSyncGroupModel(this SyncedGameInstance instance)
        {
            if (instance == null)
                return null;

            // The whole instance goes to the model constructor, which does its own field
            // extraction.
            return new AddonSyncGroupModel(instance);
        }

        public static AddonSyncGroupModel[] ToAddonSyncGroupModels(this IEnumerable<SyncedGameInstance> groups)
        {
            if (groups == null)
                return null;

            // Nulls in the source sequence become null results, and the Where clause removes them.
            return groups.Select(ToAddonSyncGroupModel).Where(o => o != null).ToArray();
        }

        public static AddonSyncComputerModel ToAddonSyncComputerModel(this SyncedComputer syncedComputer)
        {
            if (syncedComputer == null)
                return null;

            return new AddonSyncComputerModel(
                syncedComputer.ComputerId,
                syncedComputer.ComputerName,
                syncedComputer.InstanceGuid,
                syncedComputer.InstanceLabel,
                syncedComputer.DisplayLabel
            );
        }

        public static AddonSyncComputerModel[] ToAddonSyncComputerModels(this IEnumerable<SyncedComputer> syncedComputers)
        {
            if (syncedComputers == null)
                return null;

            return syncedComputers.Select(ToAddonSyncComputerModel).Where(o => o != null).ToArray();
        }
    }
}
