using Dratavo.AddOns;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Desktop.Utility;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Settings;
using Dratavo.Radium.WowDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// The adapter responsible for addon and package management.
    /// </summary>
    public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Updates the preference auto-backup for the given game-instance.
        /// </summary>
        /// <param name="gameInstanceID">The target game instance ID.</param>
        /// <param name="shouldBackupSavedVariables">If the Laguna plugin should auto-backup on addon sync.</param>
        public void UpdateAddonSyncPreferenceBackupSavedVariables(Guid gameInstanceID, bool shouldBackupSavedVariables)
        {
            // An unknown instance or one without a sync profile leaves the call as a silent no-op,
            // so the preference is never stored for it.
            IGameInstance gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null || gameInstance.SyncProfile == null)
                return;

            gameInstance.SyncProfile.PreferenceBackupSavedVariables = shouldBackupSavedVariables;
        }

        /// <summary>
        /// Updates the preference auto-sync for the given game-instance.
        /// </summary>
        /// <param name="gameInstanceID">The target game instance ID.</param>
        /// <param name="shouldAutoSync">Whether or not to enable the Laguna plugin's addon auto-sync.</param>
        public void UpdateAddonSyncPreferenceAutoSync(Guid gameInstanceID, bool shouldAutoSync)
        {
            // The same guard applies; nothing is created when the sync profile is missing.
            IGameInstance gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null || gameInstance.SyncProfile == null)
                return;

            gameInstance.SyncProfile.PreferenceAutoSync = shouldAutoSync;
        }

        /// <summary>
        /// Updates the preference auto-delete for the given game-instance in the Laguna plugin.
        /// </summary>
        /// <param name="gameInstanceID">The target game instance ID.</param>
        /// <param name="shouldAutoDelete">If the Laguna plugin should auto-delete removed addons on sync.</param>
        public void UpdateAddonSyncPreferenceAutoDelete(Guid gameInstanceID, bool shouldAutoDelete)
        {
            // The same guard applies; the flag is set only on an existing sync profile.
            IGameInstance gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null || gameInstance.SyncProfile == null)
                return;

            gameInstance.SyncProfile.PreferenceAutoDelete = shouldAutoDelete;
        }

        /// <summary>
        /// Updates the preference enabled state for the given game-instance in the Laguna plugin.
        /// </summary>
        /// <param name="gameInstanceID">The target game instance ID.</param>
        /// <param name="isEnabled">The value to set the preference for.</param>
        public void UpdateAddonSyncPreferenceEnabled(Guid gameInstanceID, bool isEnabled)
        {
            // The same guard applies; the enabled flag is only changed on an instance that already
            // has a sync profile.
            IGameInstance gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null || gameInstance.SyncProfile == null)
                return;

            gameInstance.SyncProfile.PreferenceEnabled = isEnabled;
        }

        /// <summary>
        /// Gets the computer name for use with the Laguna plugin.
        /// </summary>
        /// <returns></returns>
        public string GetComputerName()
        {
            string machineName = System.Environment.MachineName;
            return machineName;
        }

        /// <summary>
        /// Tells listeners that the CCIP install flow has been cancelled by the user, which is
        /// required when a CCIP install is cancelled during the install information screen flows.
        /// </summary>
        public void RaiseCCIPInstallCancelled(CCIPInstallCancelledReason reason)
        {
            // The null-conditional invoke makes this safe to call when nobody has subscribed.
            this.CCIPInstallCancelled?.Invoke(this, new CCIPInstallCancelledEventArgs(reason));
        }

        /// <summary>
        /// Updates the WowDB plugin enabled state.
        /// </summary>
        /// <param name="isEnabled">If the WowDB plugin should be enabled.</param>
        public void UpdateWowDBEnabled(bool isEnabled)
        {
            // Both branches act on the shared plugin instance, so this is a global switch and not
            // a per-game one.
            if (isEnabled)
                WowDbPlugin.Instance.Enable();
            else
                WowDbPlugin.Instance.Disable();
        }

        #region Addon/Package Management

        /// <summary>
        /// Cancels the task directly, so we can stay within our fake threaded memory model.
        /// </summary>
        /// <param name="gameID">The game ID addon is under.</param>
        /// <param name="addonID">The addon ID to cancel install tasks for.</param>
        public void CancelAddonInstallTask(int gameID, int addonID)
        {
            // The lookup passes false as its second argument, and a missing addon or an addon with
            // no install token makes this a silent no-op.
            BrowsableAddon addon = AddonDatabaseManager.Instance.GetByGameID(gameID).GetAddOnById(addonID, false);
            if (addon == null || addon.InstallToken == null)
                return;

            addon.InstallToken.Cancel();
        }

        /// <summary>
        /// Captures the user input directly, so we can stay within our fake threaded memory model.
        /// </summary>
        /// <param name="gameID">The game ID addon is under.</param>
        /// <param name="addonID">The addon ID to capture user input for.</param>
        /// <param name="inputType">The type of user input being captured.</param>
        public void CaptureAddonInstallTaskUserInput(int gameID, int addonID, InstallTokenUserInputType inputType, string value = null)
        {
            // The input is forwarded only when the addon has a live install token; otherwise it is
            // dropped without an error.
            BrowsableAddon addon = AddonDatabaseManager.Instance.GetByGameID(gameID).GetAddOnById(addonID, false);
            if (addon == null || addon.InstallToken == null)
                return;

            // The value defaults to null, so input types that carry no text can omit it.
            addon.InstallToken.UserInput(inputType, value);
        }

        /// <summary>
        /// Cancels the task directly, so we can stay within our fake threaded memory model.
        /// </summary>
        /// <param name="gameInstanceID">The GUID for the game instance to act on.</param>
        /// <param name="addonID">The addon ID to cancel install tasks for.</param>
        public void CancelAddonInstanceInstallTask(Guid gameInstanceID, int addonID)
        {
            // An unknown game instance GUID is ignored rather than treated as an error.
            IGameInstance gameInstance = GameInstanceDatabase.Instance.GetByGuid(gameInstanceID);
            if (gameInstance == null)
                return;

            // The addon is looked up in the instance's installed addons, not in the game's
            // browsable database used by the other cancel method.
            AddonInstance addonInstance = gameInstance.GetAddOnById(addonID);
            if (addonInstance == null || addonInstance.InstallToken == null)
                return;

            addonInstance.InstallToken.Cancel();
        }

        #endregion Addon/Package Management

        /// <summary>
        /// Retrieves the category IDs available in the addon database, optionally filtering by section ID.
        /// </summary>
        /// <param name="gameID">The local game ID db.</param>
        /// <param name="sectionID">The section ID to perform the filter on. -1 Will return all registered game indexes.</param>
        /// <returns></returns>
        public int[] GetCategoryIDsBySection(int gameID, int sectionID)
        {
            //Eek, in this sort of case it is easier to just
            //Override the DB filter, we need all categories.
            if (sectionID == -1)
            {
                // A section ID of -1 reads the category database directly and skips the addon
                // database, so these IDs are neither de-duplicated by name nor sorted.
                return CategoryDatabase.Instance.GetCategoriesForGameID(gameID).Select(c => c.CategoryID).ToArray();
            }

            var db = AddonDatabaseManager.Instance.GetByGameID(gameID);
            // A missing database or item list returns null, while the -1 branch above returns an
            // array, so callers must handle both.
            if (db == null || db.Items == null)
                return null;

            // Only addons whose section matches contribute categories, so a section with no addons
            // yields an empty array rather than null.
            AddOnCategory[] list = db.Items.Where(s => s.SectionID == sectionID).SelectMany(a => a.Categories).ToArray();

            // Duplicates are collapsed by category name rather than ID, and the result is ordered
            // by name, so the returned IDs follow alphabetical name order and not database order.
            return list.DistinctBy(e => e.Name)
               .OrderBy(l => l.Name)
               .Select(c => c.CategoryID)
               .ToArray();
        }

        /// <summary>
        /// Gets information about whether this launch is a v5 migration launch, and a notification should be presented to the user.
        /// </summary>
        /// <returns></returns>
        public V5MigrationLaunchEventArgs GetIsV5MigrationLaunch()
        {
            // A notice is due only when this launch is a migration launch and the stored status is
            // still Unchecked; once the status changes, this returns false even on a migration
            // launch.
            var shouldNotify = RadiumApp.V5MigrationLaunch && AddonSettings.Instance.V5MigrationStatus == V5MigrationStatus.Unchecked;
            return new V5MigrationLaunchEventArgs(shouldNotify, RadiumApp.V5MigrationCommand);
        }

        /// <summary>
        /// Orders featured sort items by their display index; items without one go last.
        /// </summary>
        private class FeaturedSortItemComparer : IComparer<FeaturedSortItem>
        {
            public int Compare(FeaturedSortItem x, FeaturedSortItem y)
            {
                // Null entries sort before all non-null entries, and two nulls compare equal.
                if (x == null && y == null)
                    return 0;

                if (x == null)
                    return -1;

                if (y == null)
                    return 1;

                // When neither item has a display index, a non-secondary item comes before a
                // secondary one, and two items with the same flag compare equal.
                if (x.DisplayIndexItem == null && y.DisplayIndexItem == null)
                {
                    if (x.IsSecondary == y.IsSecondary)
                        return 0;

                    if (y.IsSecondary)
                        return -1;

                    return 1;
                }

                // An item with a display index always precedes one without, whatever the secondary
                // flags are.
                if (x.DisplayIndexItem == null)
                    return 1;

                if (y.DisplayIndexItem == null)
                    return -1;

                // Lower display indexes come first; for example, index 1 sorts before index 3, and
                // equal indexes compare equal.
                if (x.DisplayIndexItem.DisplayIndex < y.DisplayIndexItem.DisplayIndex)
                    return -1;

                if (x.DisplayIndexItem.DisplayIndex > y.DisplayIndexItem.DisplayIndex)
                    return 1;

                return 0;
            }
        }

        /// <summary>
        /// Pairs a featured display index item with a flag used for ordering.
        /// </summary>
        private class FeaturedSortItem
        {
            public FeaturedDisplayIndexItem DisplayIndexItem { get; private set; }

            public bool IsSecondary { get; private set; }

            public FeaturedSortItem(FeaturedDisplayIndexItem displayIndexItem, bool isSecondary)
            {
                DisplayIndexItem = displayIndexItem;
                IsSecondary = isSecondary;
            }
        }
    }
}
