/*
 * Publishes addon-related notifications to desktop subscribers through twelve events declared
 * here, each kept in its own delegate field that is changed without locks by CombineHandler and
 * RemoveHandler. Each raise method copies its field into a local before the null test and the
 * call, so a handler removed on another thread between those steps cannot cause a null call.
 * Initialize sends the starting state in a fixed order: the instance list, whether the addon
 * plugin counts as enabled, the migration status, and then a scanning notice for each instance
 * that is already scanning.
 */
namespace Dratavo.Radium.Desktop.Adapters
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Dratavo.Common.Base;
    using Dratavo.Radium.Addons;
    using Dratavo.Radium.Desktop.Framework;
    using Dratavo.Radium.Desktop.Models.Addons;
    using Dratavo.Radium.Desktop.Utility;
    using Dratavo.Radium.Games;
    using Dratavo.Radium.Settings;

    /// <summary>
    /// Addon Adapter
    /// </summary>
    public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Adding and removing go through the compare-and-swap helpers instead of plain assignment,
        /// so two threads subscribing at once cannot overwrite each other and lose a handler.
        /// </summary>
        public event EventHandler GameDetectionCompleted
        {
            add { CombineHandler(ref q6fYJIjndG, value); }
            remove { RemoveHandler(ref q6fYJIjndG, value); }
        }

        public event EventHandler<FolderRepairCompletedEventArgs> FolderRepairCompleted
        {
            add { CombineHandler(ref QuNY7IOp3Q, value); }
            remove { RemoveHandler(ref QuNY7IOp3Q, value); }
        }

        public event EventHandler<HasAddonPluginEnabledEventArgs> HasAddonPluginEnabled
        {
            add { CombineHandler(ref wVRY0stOs2, value); }
            remove { RemoveHandler(ref wVRY0stOs2, value); }
        }

        public event EventHandler<AddonSyncManagerIsBusyChangedEventArgs> AddonSyncManagerIsBusyChanged
        {
            add { CombineHandler(ref LJIYgY1fvr, value); }
            remove { RemoveHandler(ref LJIYgY1fvr, value); }
        }

        public event EventHandler<MigrateAddonSettingsEventArgs> MigrateAddonSettings
        {
            add { CombineHandler(ref AAwYYhyEHd, value); }
            remove { RemoveHandler(ref AAwYYhyEHd, value); }
        }

        public event EventHandler<AddonMigrationCompleteEventArgs> AddonMigrationComplete
        {
            add { CombineHandler(ref cYfY2eCnCS, value); }
            remove { RemoveHandler(ref cYfY2eCnCS, value); }
        }

        public event EventHandler<RemoteAddonInstallEventArgs> RemoteAddonInstall
        {
            add { CombineHandler(ref MLbYowsaQ1, value); }
            remove { RemoveHandler(ref MLbYowsaQ1, value); }
        }

        public event EventHandler<ErrorScanningDriveEventArgs> ErrorScanningDrive
        {
            add { CombineHandler(ref MXqYHRhnLY, value); }
            remove { RemoveHandler(ref MXqYHRhnLY, value); }
        }

        public event EventHandler<AddonInstallTaskLicenseAgreementEventArgs> AddonInstallTaskLicenseAgreement
        {
            add { CombineHandler(ref xAlYVqXawG, value); }
            remove { RemoveHandler(ref xAlYVqXawG, value); }
        }

        public event EventHandler<AddonInstallTaskPromptChoiceEventArgs> AddonInstallTaskPromptChoice
        {
            add { CombineHandler(ref E9VYbZyt4q, value); }
            remove { RemoveHandler(ref E9VYbZyt4q, value); }
        }

        public event EventHandler<AddonInstallTaskUserMessageEventArgs> AddonInstallTaskUserMessage
        {
            add { CombineHandler(ref QUnYt8CIcx, value); }
            remove { RemoveHandler(ref QUnYt8CIcx, value); }
        }

        public event EventHandler<ReportMigrationStatusEventArgs> ReportMigrationStatus
        {
            add { CombineHandler(ref xgOYPGHD9A, value); }
            remove { RemoveHandler(ref xgOYPGHD9A, value); }
        }

        /// <summary>
        /// Reads the field, builds the combined delegate, and stores it only if the field still
        /// holds what was read. If another thread changed it in between, CompareExchange returns
        /// that newer value and the loop retries from it. Combining onto a null field yields just
        /// the new handler, so the first subscriber needs no special case.
        /// </summary>
        private static void CombineHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T previous;
            do
            {
                previous = current;
                var combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
                current = Interlocked.CompareExchange(ref field, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same retry loop as CombineHandler. Removing the last handler leaves null, so the raise
        /// methods skip the call. Removing a handler that is not subscribed returns the list
        /// unchanged, so the swap succeeds on the first pass.
        /// </summary>
        private static void RemoveHandler<T>(ref T field, T value) where T : class
        {
            T current = field;
            T previous;
            do
            {
                previous = current;
                var remaining = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
                current = Interlocked.CompareExchange(ref field, remaining, previous);
            }
            while (current != previous);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            var instances = GameInstance<AddonGameInstance, AddonInstance>.GetAllInstances();
            // The same instances result feeds this Initialized notification and the scanning loop
            // below.
            RaiseGameInstancesChanged(GameInstancesChangedReason.Initialized, AddonExtensions.ToGameInstanceInfos(instances));
            RaiseHasAddonPluginEnabled();
            RaiseReportMigrationStatus();
            foreach (AddonGameInstance addonGameInstance in instances)
            {
                // Only instances that are scanning now get a notice, so subscribers hear nothing
                // about idle ones.
                if (addonGameInstance.IsScanning)
                {
                    RaiseGameInstanceIsScanningChanged(addonGameInstance.Guid, addonGameInstance.IsScanning);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAddonsPluginEnabled()
        {
            // Both queries pass the same identifier, so enablement and user override refer to one
            // plugin.
            var isPluginEnabled = BaseSingleton<Dratavo.Radium.Plugins.PluginManager>.Instance.IsPluginEnabled(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(128430));
            var isPluginUserOverriden = BaseSingleton<Dratavo.Radium.Plugins.PluginManager>.Instance.IsPluginUserOverriden(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(128430));
            // Reports enabled during a V5 migration launch, or when at least one addon game
            // instance exists while the plugin is off and the user has not overridden it. For
            // example, with instances present, enabled false and overridden false the result is
            // true; with overridden true it falls through and returns false.
            if (RadiumApp.V5MigrationLaunch || (GameInstance<AddonGameInstance, AddonInstance>.HasInstances((AddonGameInstance instance) => true) && !isPluginEnabled && !isPluginUserOverriden))
            {
                return true;
            }

            return isPluginEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseReportMigrationStatus()
        {
            // The local copy keeps the null test and the call on the same delegate even if the
            // field changes meanwhile.
            var handler = xgOYPGHD9A;
            if (handler != null)
            {
                // A V5 migration launch reports success whatever status is stored; otherwise only
                // MigrationSuccess counts. The settings are read only when someone is subscribed.
                var migrationCompleteSuccessfully = RadiumApp.V5MigrationLaunch || (BaseSettings<AddonSettings>.Instance.V5MigrationStatus == V5MigrationStatus.MigrationSuccess);
                handler(this, new ReportMigrationStatusEventArgs(migrationCompleteSuccessfully));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseErrorScanningDrive(string driveName, string errorDescription)
        {
            var handler = MXqYHRhnLY;
            if (handler != null)
            {
                handler(this, new ErrorScanningDriveEventArgs(driveName, errorDescription));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseHasAddonPluginEnabled()
        {
            // Recomputed on every call, so the event always carries the current plugin state
            // rather than a cached value.
            OnHasAddonPluginEnabled(IsAddonsPluginEnabled());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHasAddonPluginEnabled(bool isEnabled)
        {
            var handler = wVRY0stOs2;
            if (handler != null)
            {
                handler(this, new HasAddonPluginEnabledEventArgs(isEnabled));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseRemoteAddonInstall(int addonID, int gameID, Guid gameInstanceID, bool isInstallingMultipleAddons)
        {
            var handler = MLbYowsaQ1;
            if (handler != null)
            {
                // The arguments are passed on unchanged; nothing happens when no handler is
                // attached.
                handler(this, new RemoteAddonInstallEventArgs(addonID, gameID, gameInstanceID, isInstallingMultipleAddons));
            }
        }
    }
}
