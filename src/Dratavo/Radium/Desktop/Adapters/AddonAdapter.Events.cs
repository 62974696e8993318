/*
 * Declares the events the addon adapter raises for games, game instances, addons, the install
 * queue, scans, the addon database and game detection, plus three readonly fields of shared state.
 */
using System;
using System.Collections.Concurrent;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;

namespace Dratavo.Radium.Desktop.Adapters
{
    public partial class AddonAdapter : IAddonAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Its type argument matches the AddonInstancesChanged event's arguments.
        /// </summary>
        private readonly EventBatcher<AddonInstancesChangedEventArgs> addonInstancesChangedBatcher;
        /// <summary>
        /// Holds single progress items, not the AddonInstallTaskProgressChangedEventArgs type the
        /// matching event carries.
        /// </summary>
        private readonly EventBatcher<AddonInstallTaskProgressChangedItem> addonInstallTaskProgressBatcher;
        /// <summary>
        /// ConcurrentDictionary lets several threads read and set flags by integer id without a
        /// separate lock, and readonly fixes only the reference, so the entries can still change.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> flagsById;

        #region Events
        // Events
        public event EventHandler<CCIPInstallCancelledEventArgs> CcipInstallCancelled;

        public event EventHandler<GamesChangedEventArgs> GamesChanged;

        public event EventHandler<GameInstancesChangedEventArgs> GameInstancesChanged;

        public event EventHandler<AddonInstancesChangedEventArgs> AddonInstancesChanged;

        public event EventHandler<InstallQueueIsAvailableChangedEventArgs> InstallQueueIsAvailableChanged;

        public event EventHandler<GameInstanceIsScanningChangedEventArgs> GameInstanceIsScanningChanged;

        public event EventHandler<GameInstanceScanCompletedEventArgs> GameInstanceScanCompleted;

        public event EventHandler<AddonDatabaseProgressChangedEventArgs> AddonDatabaseProgressChanged;

        public event EventHandler<AddonDatabaseLoadCompletedEventArgs> AddonDatabaseLoadCompleted;

        public event EventHandler<AddonInstallTaskProgressChangedEventArgs> AddonInstallTaskProgressChanged;

        public event EventHandler<GameDetectionProgressChangedEventArgs> GameDetectionProgressChanged;
        #endregion
    }
}
