using System.Linq;

namespace Dratavo.Radium
{
    /// <summary>
    /// Responsible for determining when an update is available, what channel to check and doing updates.
    /// </summary>
    [Dratavo.Common.MirroredSingleton]
    public class ClientUpdater : Dratavo.Common.Base.BaseSingleton<ClientUpdater>
    {
        private Dratavo.UpdaterCore.UpdateEventArgs m_updateEventArgs;
        private bool m_switchRequested;
        private bool m_isBusy;

        private UpdateCheckType m_mode;

        private Dratavo.UpdaterCore.UpdateEventArgs LastUpdateEventArgs
        {
            get { return m_updateEventArgs; }
            set { m_updateEventArgs = value; }
        }

        [Dratavo.Common.MirroredMethod]
        public void TriggerTestUpdate()
        {
            // Goes only through OnUpdateAvailable, so listeners see an update with an empty
            // AppUpdate. Nothing is installed unless a listener starts one.
            OnUpdateAvailable(new Dratavo.UpdaterCore.UpdateEventArgs()
            {
                Error = null,
                NeedsUpdate = true,
                StartTrayed = true,
                UpdateSynchronously = true,
                Update = new Dratavo.UpdaterCore.AppUpdate()
            });
        }

        /// <summary>Ctor.</summary>
        public ClientUpdater()
        {
            // Subscribed once per instance for the instance's lifetime. All check results from
            // UpdateManager reach UpdateManager_UpdateAvailable.
            Dratavo.UpdaterCore.UpdateManager.Instance.UpdateAvailable += UpdateManager_UpdateAvailable;
            this.IsBusy = false;
        }

        /// <summary>
        /// Event fires when the client is about to restart due to a user clicking "Update."
        /// </summary>
        public event System.EventHandler ClientUpdating;

        /// <summary>
        /// Switches the update branch and requests an update.
        /// </summary>
        /// <param name="releaseType">The branch to switch to.</param>
        public void SwitchBranch(Dratavo.UpdaterCore.ReleaseTypes releaseType)
        {
            Desktop.StartupSettings.ReleaseType = (int)releaseType;
            // The flag makes OnUpdateCheckComplete install a found update immediately.
            // SwitchPreferredBranch leaves it unset, so its result is only reported.
            m_switchRequested = true;
            this.CheckForUpdates(UpdateCheckType.UserCheck);
        }

        /// <summary>
        /// Switches the release channel and checks for an update without setting the
        /// forced update flag.
        /// </summary>
        /// <param name="releaseType">Channel for selection</param>
        [Dratavo.Common.MirroredMethod]
        public void SwitchPreferredBranch(Dratavo.UpdaterCore.ReleaseTypes releaseType)
        {
            Desktop.StartupSettings.ReleaseType = (int)releaseType;
            this.CheckForUpdates(UpdateCheckType.UserCheck);
        }

        /// <summary>
        /// Indicates whether the module is busy with pending updates.
        /// </summary>
        public bool IsBusy
        {
            get { return m_isBusy; }
            set { m_isBusy = value; }
        }

        /// <summary>
        /// Checks the integrity of the files inside the client directory.
        /// </summary>
        /// <returns>True if all files pass, false if one fails.</returns>
        public bool CheckIntegrity(out System.Uri validHost)
        {
            validHost = null;

            //	Skip check if the connetion is offline
            if (Networking.NetworkManager.Instance.IsOffline)
            {
                // Returning true means "no known failure", not "verified". The offline,
                // unreachable-server, missing-directory and exception paths all return true.
                return true;
            }

            Dratavo.Logging.Logger.Info("[Updating] Integrity check started");

            try
            {
                // Hosts are tried in order and the first non-null update wins. validHost stays
                // null unless a host answered. The check always compares against the stable
                // channel at the running version.
                var update = default(Dratavo.UpdaterCore.AppUpdate);

                //	Pull an update from any of the update hosts
                foreach(var host in Networking.ServiceConstants.ApplicationUpdateHosts)
                {
                    update = Dratavo.UpdaterCore.UpdateManager.Instance.GetAppUpdate(host, Dratavo.UpdaterCore.ReleaseTypes.stable, RadiumApp.ApplicationVersion, true);

                    if (update != null)
                    {
                        validHost = host;
                        break;
                    }
                }

                if (update == null)
                {
                    Dratavo.Logging.Logger.Error("[Updating} Integrity check failed during server check");

                    //	Ignore the check if we can't contact the update service. 
                    //	We'll try the update again later anyway.
                    return true;
                }

                var appDirectoryInfo = new System.IO.DirectoryInfo(RadiumApp.ApplicationPath);

                if (!appDirectoryInfo.Exists)
                {
                    Dratavo.Logging.Logger.Error("[Updating] Integrity check failed, application directory was invalid: " + RadiumApp.ApplicationPath);
                    return true;
                }

                var currentFiles = appDirectoryInfo.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

				// Having fewer files than the server lists is only logged. Missing files are
				// caught by the per-file loop below.
				if (currentFiles.Count() < update.Files.Count)
                {
                    Dratavo.Logging.Logger.Error("[Updating] Integrity check found that the installation contained fewer files than expected.", new { FileCount = currentFiles.Count(), ExpectedCount = update.Files.Count });
                }

                //	Get the integrity of the current installation
                var validInstallation = true;			

                //	Re-initialize the file integrity database with a scan-overwrite
                //	That way if for some reason the file integrity database failed to open, we'll re write it
                FileIntegrity.FileIntegrityDatabase.Instance.Initialize(false);

                //	Stopwatch for db transactions
                var swIntegrityDbTimer = System.Diagnostics.Stopwatch.StartNew();
                foreach (var file in update.Files)
                {
                    var filePath = System.IO.Path.Combine(appDirectoryInfo.FullName, file.Name);
                    var fileInfo = new System.IO.FileInfo(filePath);

                    //	Look at the FileIntegrityDatabase, see if this file was already scanned.

                    var integrityCheck = FileIntegrity.FileIntegrityDatabase.Instance.GetByKey(file.Name);

                    //	As long as the record exists and the file in question wasn't written to disk, skip it.
                    //	So, for example, if the file writer says it wrote to the file "2 hours ago", but the scan 
                    //	for that file says it scanned it 12 hours ago, just re-use the old unchanged data and 
                    //	assume the file has not changed.

                    if (!fileInfo.Exists)
                    {
                        //	file does not exist
                        Dratavo.Logging.Logger.Error("[Updating] Integrity check failed, file missing:" + file.Name);

                        validInstallation = false;
                        continue;
                    }

                    // The file is hashed only when there is no scan record or it was written after
                    // its last scan. Otherwise it is skipped and not counted as failing.
                    if (integrityCheck == null || integrityCheck.LastScanTime < fileInfo.LastWriteTimeUtc)
                    {
                        //	Should re-scan, never check this before
                        var fileHash = Dratavo.UpdaterCore.FileHelper.GetFileHash(filePath);

                        if (file.Hash != fileHash)
                        {
                            // A mismatch on a ".new" file is still logged but leaves
                            // validInstallation unchanged. Only a missing file or a hash mismatch
                            // on any other file makes the method return false.
                            if (System.IO.Path.GetExtension(filePath) != ".new")
                            {
                                //	If the application passes this check, it gets overwritten during upgrade, so it's not really worth marking it as failing.
                                validInstallation = false;
                            }

                            Dratavo.Logging.Logger.Error("[Updating] Integrity check failed, hash mismatch:" + file.Name, new { Filename = file.Name, FileHash = fileHash, ServerHash = file.Hash });
                        }

                        if (file.Hash == fileHash)
                        {
                            FileIntegrity.FileIntegrityDatabase.Instance.AddOrReplace(new FileIntegrity.FileIntegrityCheck()
                            {
                                Filename = file.Name,
                                LastScanTime = System.DateTime.UtcNow
                            });
                        }
                    }
                }

                // The database is saved once after the loop rather than after each record.
                FileIntegrity.FileIntegrityDatabase.Instance.SaveToDisk();

                swIntegrityDbTimer.Stop();
                Dratavo.Logging.Logger.Info("[Updating] Integrity db operations took " + swIntegrityDbTimer.Elapsed.TotalSeconds.ToString("N3") + " seconds");

                //	Look for files not on the list/
                //	Limit it to these directories becuyse the installer can drop
                //	a lot of appdata/misc files that don't exist in the client app directory and shouldn't be removed.

                foreach (var file in currentFiles)
                {
                    // Builds a lower-cased path relative to the app directory for comparison with
                    // the server list. For example, "C:\App\Plugins\X.dll" under "C:\App" becomes
                    // "plugins\x.dll".
                    var relativePath = file.FullName.ToLowerInvariant().Replace(appDirectoryInfo.FullName.ToLowerInvariant() + "\\", "");

                    // Paths starting with "wow" are ignored. An unknown file is only logged and
                    // never changes the result.
                    if (!relativePath.StartsWith("wow") && !update.Files.Any(p => p.Name.ToLowerInvariant() == relativePath))
                    {
                        Dratavo.Logging.Logger.Error("[Updating] Integrity check failed, unknown file found:" + relativePath);
                    }
                }

                Dratavo.Logging.Logger.Info("[Updating] Integrity check completed");

                return validInstallation;
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex);
                // An unexpected error counts as passing, so a failing check never triggers a
                // repair by itself.
                return true;
            }
        }

        public bool TryRepairFiles(System.Uri host)
        {
            return InstallRepairer.RepairInstallation(host, UpdaterCore.ReleaseTypes.stable, RadiumApp.ApplicationVersion);
        }

        /// <summary>
        /// Force a check for updates immediately
        /// </summary>
        /// <param name="mode">Type of check to perform.</param>
        [Dratavo.Common.MirroredMethod]
        public void CheckForUpdates(UpdateCheckType mode)
        {
            // Every skipped check still raises UpdateAvailable with NeedsUpdate false, so
            // listeners waiting on a result get one.
            if (this.IsBusy)
            {
                Dratavo.Logging.Logger.Info("[Update] Check Skipped. Updater is busy.");
                OnUpdateAvailable(null);
                return;
            }

            if (System.Diagnostics.Debugger.IsAttached)
            {
                OnUpdateAvailable(null);
                return;
            }

            //  Don't try to check for updates if a plugin is busy.
            //  Even if they said they want to update, that would interrupt
            //  the plugin. Leave it until it's done.
            if (mode != UpdateCheckType.UserCheck && Common.Base.BaseSingleton<Plugins.PluginManager>.Instance.PluginsBusy)
            {
                Dratavo.Logging.Logger.Info("[Update] Check Skipped. Plugins are busy.");
                OnUpdateAvailable(null);
                return;
            }

            try
            {
                //	m_mode is accessed by the update manager CB event
                m_mode = mode;
                Dratavo.UpdaterCore.UpdateManager.Instance.CheckForUpdatesAsync(Networking.ServiceConstants.ApplicationUpdateHosts,
                    (UpdaterCore.ReleaseTypes)Desktop.StartupSettings.ReleaseType, UpdaterCore.ReleaseTypes.stable, true, true);
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex);
                OnUpdateAvailable(null, ex);
            }
        }

        /// <summary>
        /// Event fires when an update is detected or the update check is complete.
        /// </summary>
        [Dratavo.Common.MirroredEvent]
        public event System.EventHandler<Dratavo.UpdaterCore.UpdateEventArgs> UpdateAvailable;

        /// <summary>
        /// Handles the raising of the UpdateAvailable event.
        /// </summary>
        /// <param name="e">Event context information.</param>
        private void OnUpdateAvailable(Dratavo.UpdaterCore.UpdateEventArgs e, System.Exception error = null)
        {
            if (e == null)
            {
                e = new Dratavo.UpdaterCore.UpdateEventArgs()
                {
                    NeedsUpdate = false,
                    Update = null,
                    Error = error
                };
            }

            // LastUpdateEventArgs is stored only when there are subscribers. Without them,
            // StartUserUpdate() keeps the previous value.
            if (UpdateAvailable != null)
            {
                LastUpdateEventArgs = e;
                UpdateAvailable(this, e);
            }
            try
            {
                // The Laguna notification is raised even without subscribers. Its exceptions are
                // logged so they don't reach the caller.
                Desktop.Laguna.Update.RaiseUpdateAvailable(e, false);
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex);
            }
        }


        /// <summary>
        /// Checks for updates during the client startup.
        /// </summary>
        /// <param name="isTrayed">Mode type</param>
        public bool StartupCheck(System.Threading.CancellationToken cancellationToken, bool isTrayed = false)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Dratavo.Logging.Logger.Info("Skipping update startup check due to debugger being attached.");
                return false;
            }

            Dratavo.UpdaterCore.ReleaseTypes releaseType = Dratavo.UpdaterCore.ReleaseTypes.stable;

            try
            {
                releaseType = (Dratavo.UpdaterCore.ReleaseTypes)Desktop.StartupSettings.ReleaseType;
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, "Failed to parse selected release type.");
            }

            Dratavo.Logging.Logger.Info("Checking for updates via {Primary}/{Secondary} with {Mode} and base branch {Stable}",
                new { Primary = Networking.ServiceConstants.PrimaryApplicationUpdateHost, Secondary = Networking.ServiceConstants.ApplicationUpdateHosts, Mode = releaseType, Stable = Dratavo.UpdaterCore.ReleaseTypes.stable });

            var result = Dratavo.UpdaterCore.UpdateManager.Instance.CheckForUpdates(Networking.ServiceConstants.ApplicationUpdateHosts,
                releaseType, Dratavo.UpdaterCore.ReleaseTypes.stable, true, false);

            // Any non-success status returns false. True means an update was found and DoUpdate
            // was called.
            if (result.Status != UpdaterCore.UpdateCheckStatus.Success)
            {
                return false;
            }

            Dratavo.Logging.Logger.Info("[Updating] Update {Version} found and will be installed on {ReleaseType} branch.", new { Version = result.Update.Version.ToString(), ReleaseType = result.Update.ReleaseType });

            // Update already checked for. Start update
            if (cancellationToken.IsCancellationRequested)
            {
                Dratavo.Logging.Logger.Warn("Update cancelled.");
                return false;
            }

            // Startup updates always run synchronously on the calling thread.
            DoUpdate(new Dratavo.UpdaterCore.UpdateEventArgs()
            {
                Update = result.Update,
                Error = null,
                NeedsUpdate = true,
                UpdateSynchronously = true
            },
            isTrayed);

            return true;
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <param name="e">Update Event</param>
        private void OnUpdateCheckComplete(Dratavo.UpdaterCore.UpdateEventArgs e)
        {
            // The flag is cleared on the first completed check, whether or not that check found an
            // update.
            if (m_switchRequested)
            {
                m_switchRequested = false;
                if (e.NeedsUpdate)
                {
                    DoUpdate(e, false);
                }
            }
            OnUpdateAvailable(e);
        }

        /// <summary>
        /// Determines timing involved in applying an update.
        /// </summary>
        /// <param name="e">Update Event Information.</param>
        private void OnAutomaticCheckComplete(Dratavo.UpdaterCore.UpdateEventArgs e)
        {
            try
            {
                if (!e.NeedsUpdate)
                {
                    Dratavo.Logging.Logger.Debug("[Updating] Automatic Update | No Update Available");
                    return;
                }
                Dratavo.Logging.Logger.Info("[Updating] Automatic Update | Update Available");
                if (Common.Base.BaseSingleton<Plugins.PluginManager>.Instance.PluginsBusy)
                {
                    Dratavo.Logging.Logger.Info("[Update] Check Skipped. Plugins are busy.");
                    return;
                }

                // Set while the automatic result is handled, so CheckForUpdates skips new checks
                // during this time. It is cleared in the finally block even when DoUpdate handed
                // work to a background task.
                this.IsBusy = true;
                var idleTime = System.TimeSpan.Zero;

                try
                {
                    // If the idle time can't be read it stays zero, which counts as active.
                    idleTime = Utilities.IdleTimeFinder.GetIdleTime();
                    Dratavo.Logging.Logger.Info("[Updating] Automatic Update | User has been idle for " + idleTime.TotalMinutes);
                }
                catch (System.Exception ex)
                {
                    Dratavo.Logging.Logger.Error(ex, "[Updating] Automatic Update | Failed to get desktop idle time, will assume not idle.");
                }

                // Restart to the tray when the client is trayed or its window is not focused.
                bool launchTrayed = ((Dratavo.Radium.Core.CoreManager.State == Enumerations.EClientState.Trayed) || !Notifications.NotificationManager.Instance.IsFocused);

                // Five minutes or more of idle time installs without asking. Otherwise the user is
                // only notified.
                if (idleTime >= System.TimeSpan.FromMinutes(5))
                {
                    Dratavo.Logging.Logger.Info("[Updating] Automatic Update | User has been idle long enough to update automatically.");
                    DoUpdate(e, launchTrayed);
                }
                else
                {
                    Dratavo.Logging.Logger.Info("[Updating] Automatic Update | User is active, will not automatically update.");

                    Desktop.Laguna.Update.RaiseUpdateAvailable(e, true);
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        [Dratavo.Common.MirroredMethod]
        public void StartUserUpdate()
        {
            StartUserUpdate(this.LastUpdateEventArgs);
        }

        public void StartUserUpdate(Dratavo.UpdaterCore.UpdateEventArgs e)
        {
            DoUpdate(e, false);
        }

        /// <summary>
        /// Gets additional arguments to pass to the client on restart after the update.
        /// </summary>
        private string GetUpdateRestartArgs()
        {
            return "";
        }

        /// <summary>
        /// Perform update actions
        /// </summary>
        /// <param name="e">Update Event Info</param>
        /// <param name="trayed">Determines external setting to make sure up to date</param>
        private void DoUpdate(Dratavo.UpdaterCore.UpdateEventArgs e, bool trayed)
        {
            try
            {
                // Also covers StartUserUpdate() when no check result was stored, or when the last
                // result needed no update.
                if (e == null || !e.NeedsUpdate)
                {
                    return;
                }
                // With the update on stable and trayed set, args are "-update -releaseType:stable
                // -fallbackHost:<primary host> -fallbackReleaseType:stable -tray".
                var args = string.Format("-update -releaseType:{0} -fallbackHost:{1} -fallbackReleaseType:{2}", 
                    e.Update.ReleaseType, Networking.ServiceConstants.PrimaryApplicationUpdateHost, UpdaterCore.ReleaseTypes.stable);
                if (trayed)
                {
                    Dratavo.Logging.Logger.Info("[Updating] Launching tray after restart.");
                    args += " -tray";
                }
                // Appended with no separator, so a non-empty result must begin with a space.
                args += GetUpdateRestartArgs();
                if (e.UpdateSynchronously)
                {
                    DoUpdateSync(e, args);
                }
                else
                {
                    // The background path relies on DoUpdateSync catching its own exceptions.
                    Dratavo.Common.Extensions.TaskEx.TryRun(() =>
                    {
                        DoUpdateSync(e, args);
                    });
                }
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex);
            }
        }

        /// <summary>
        /// A relative path, so it resolves against the process's current working directory, not
        /// RadiumApp.ApplicationPath.
        /// </summary>
        private static readonly string UpdaterPath = "Updater.exe";
        private bool AttemptUpdaterLaunch()
        {
            return System.IO.File.Exists(UpdaterPath);
        }

        private void AttempLaunchUpdater(string args)
        {
            System.Diagnostics.Process.Start(UpdaterPath, args);
        }

        /// <summary>
        /// Update the target client using updater.exe while it is closed
        /// </summary>
        /// <param name="e">Update Event Info.</param>
        /// <param name="args">Update Args</param>
        private void DoUpdateSync(Dratavo.UpdaterCore.UpdateEventArgs e, string args)
        {
            try
            {
                // A failed patch only warns. The launch goes ahead with whatever updater is
                // already on disk.
                if (!Dratavo.UpdaterCore.UpdateManager.Instance.PatchUpdater(Networking.ServiceConstants.ApplicationUpdateHosts, e.Update))
                {
                    Dratavo.Logging.Logger.Warn("Updater patch failed");
                }

                // Returning here exits the whole method. If Updater.exe is missing, ClientUpdating
                // is not raised and no launch is attempted. An exception in this block instead
                // falls through to the event and the launch.
                if (!AttemptUpdaterLaunch())
                {
                    Dratavo.Logging.Logger.Warn("[Updating] Updater could not be launched after update.");
                    return;
                }
                Dratavo.Logging.Logger.Info("[Updating] Launching updater.");
                if (Plugins.PluginManager.HasInitialized)
                {
                    try
                    {
                        Common.Base.BaseSingleton<Plugins.PluginManager>.Instance.RaiseApplicationUpdate();
                    }
                    catch (System.Exception ex)
                    {
                        Dratavo.Logging.Logger.Error(ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, "[Updating] Error starting update process");
            }

            // Raised before the updater starts so subscribers can prepare for the client closing.
            System.EventHandler handler = this.ClientUpdating;
            if (handler != null)
            {
                this.ClientUpdating(this, System.EventArgs.Empty);
            }
            try
            {
                AttempLaunchUpdater(args);
            }
            catch (System.Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, "[Updating] Exception in Updater launch");
            }
        }

        /// <summary>
        /// Upon checking for an update, determine what type of handling should
        /// be done with the update.
        /// </summary>
        /// <param name="sender">Sender Information</param>
        /// <param name="e">Update Event Information</param>
        private void UpdateManager_UpdateAvailable(object sender, Dratavo.UpdaterCore.UpdateEventArgs e)
        {
            switch (m_mode)
            {
                // A user clicked "Check for updates."
                case UpdateCheckType.UserCheck:
                    OnUpdateCheckComplete(e);
                    break;

                // This is a check during the startup of the client.
                case UpdateCheckType.Startup:
                    // A startup result installs right away, restarting to the tray if the client
                    // is currently trayed.
                    DoUpdate(e, Core.CoreManager.State == Dratavo.Radium.Enumerations.EClientState.Trayed);
                    break;

                // An automatic check. This should be done in the background.
                case UpdateCheckType.Automatic:
                    OnAutomaticCheckComplete(e);
                    break;

                // None and any unrecognised mode install without the tray.
                case UpdateCheckType.None:
                default:
                    DoUpdate(e, false);
                    break;
            }
        }
    }
}
