/*
 * Passes desktop update requests to the ClientUpdater singleton. CheckForUpdates starts a user
 * check, and will not start another until RaiseUpdateAvailable reports a result.
 * RaiseUpdateAvailable stores the update arguments and raises UpdateAvailable. UpdateNow later
 * hands the stored arguments to the updater, so it uses the last reported result, or null if none
 * has been reported.
 */
using System;
using Dratavo.Common.Base;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Update;
using Dratavo.UpdaterCore;
using Dratavo.Radium.Utilities;
using System.Runtime.CompilerServices;
namespace Dratavo.Radium.Desktop.Adapters
{
    public class UpdateAdapter : IUpdateAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Set when a check starts; only RaiseUpdateAvailable clears it.
        /// </summary>
        private bool updateCheckQueued;
        private UpdateEventArgs queuedUpdateToBeApplied;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckForUpdates()
        {
            if(updateCheckQueued)
            {
                return;
            }
            updateCheckQueued = true;
            BaseSingleton<ClientUpdater>.Instance.CheckForUpdates(UpdateCheckType.UserCheck);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateNow()
        {
            BaseSingleton<ClientUpdater>.Instance.StartUserUpdate(queuedUpdateToBeApplied);
        }
        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RaiseUpdateAvailable(UpdateEventArgs args, bool showPrompt = false)
        {
            // The arguments are stored before the flag is cleared and handlers are notified, so a
            // handler that calls UpdateNow applies this update.
            queuedUpdateToBeApplied = args;
            updateCheckQueued = false;
            var handler = UpdateAvailable;
            if (handler != null)
                handler(this, new UpdateAvailableEventArgs(args.NeedsUpdate, showPrompt));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchBranch(int branch)
        {
            // SwitchBranch only changes the preferred branch, while UpdateToBranch calls the
            // updater's SwitchBranch; both cast the int directly to ReleaseTypes without a range
            // check.
            var releaseType = (ReleaseTypes)branch;
            BaseSingleton<ClientUpdater>.Instance.SwitchPreferredBranch(releaseType);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateToBranch(int branch)
        {
            var releaseType = (ReleaseTypes)branch;
            BaseSingleton<ClientUpdater>.Instance.SwitchBranch(releaseType);
        }
        /// <summary>
        /// Starts at 1 and is returned unchanged by GetCurrentReleaseType.
        /// </summary>
        private int currentBranch = 1;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCurrentReleaseType()
        {
            return currentBranch;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCurrentVersion()
        {
            return RadiumApp.ApplicationVersion.ToString();
        }
    }
}
