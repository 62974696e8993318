using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Browser;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.Networking;
using System;
using System.IO;
using System.Linq;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// Offers services allowing us to perform periodic actions
    /// in the client.
    /// </summary>
    public class PeriodicTasks
    {
        #region Private Members

        static readonly TimeSpan MIN_ADDON_UPDATE_FREQUENCY = TimeSpan.FromHours(1);
        static readonly TimeSpan MIN_CATEGORY_UPDATE_FREQUENCY = TimeSpan.FromHours(6);
        static readonly TimeSpan TEMP_FILE_CHECK_FREQUENCY = TimeSpan.FromMinutes(60);
        static readonly TimeSpan TEMP_FILE_MIN_AGE = TimeSpan.FromMinutes(60);
        private DateTime _lastAddonUpdateCheck;
        private DateTime _lastCategoryUpdateCheck;
        private DateTime _lastTempFileCheck;

        #endregion

        /// <summary>
        /// Initializes a new PeriodicTasks class. The constructor
        /// will attempt to retrieve the update frequency from the user's
        /// settings file.
        /// 
        /// If unable to do so, the last add-on update check is set to the current time.
        /// </summary>
        public PeriodicTasks()
        {
            try
            {
                // UpdateFrequency is in seconds; stamping the last check half an interval into the
                // future delays the first check to 1.5 intervals after startup, e.g. 3600 s gives
                // a first check after 90 minutes.
                _lastAddonUpdateCheck = DateTime.UtcNow.AddSeconds(UpdateFrequency / 2);
            }
            catch (Exception)
            {
                _lastAddonUpdateCheck = DateTime.UtcNow;
            }

            _lastCategoryUpdateCheck = DateTime.UtcNow;
            // MinValue makes the first temp-file cleanup run on the first connected tick.
            _lastTempFileCheck = DateTime.MinValue;
        }

        /// <summary>
        /// This method signals to the periodic tasks object that it needs
        /// to do some work. It will check for updated add-ons if enough time has
        /// elapsed, as well as update categories if enough time has elapsed.
        /// </summary>
        public void DoPeriodicTasks()
        {
            try
            {
                // Skips all three tasks while disconnected, and their timers do not advance, so
                // overdue work runs on the first connected tick.
                if (!BaseSingleton<ServiceProxy>.Instance.IsConnected)
                {
                    return;
                }

                UpdateAddons();
                UpdateCategories();
                CleanTempFiles();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Will check for add-on updates if enough time has elapsed since the last 
        /// check for add-on updates.
        /// </summary>
        void UpdateAddons()
        {
            if (DateTime.UtcNow.Subtract(_lastAddonUpdateCheck).TotalSeconds < UpdateFrequency)
            {
                return;
            }

            Logger.Info("Checking for add-on updates...");

            // The time is stamped before the checks run, so a check that throws is not retried
            // until a full interval later.
            _lastAddonUpdateCheck = DateTime.UtcNow;

            AddonDatabaseManager.Instance.CheckForUpdates(false);
            GameInstanceDatabase.Instance.CheckForUpdates(null);
        }

        /// <summary>
        /// Will check for category updates if enough time has elapsed since the last
        /// check for category updates.
        /// </summary>
        void UpdateCategories()
        {
            try
            {
                if (!_lastCategoryUpdateCheck.HasTimeIntervalElapsedUtc(MIN_CATEGORY_UPDATE_FREQUENCY))
                {
                    return;
                }

                _lastCategoryUpdateCheck = DateTime.UtcNow;

                // The loop below runs only after the cache refresh, so installed add-ons re-read
                // their primary category from refreshed data.
                CategoryDatabase.Instance.UpdateCache(false, false, true);

                var currentInstance = AddonsManager.Instance.CurrentGameInstance;
                if (currentInstance == null)
                {
                    return;
                }

                foreach (var addon in currentInstance.InstalledAddons)
                {
                    addon.PrimaryCategoryUpdated();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Will check if enough time has elapsed and initialize a task to remove and temporary files no longer needed.
        /// </summary>
        void CleanTempFiles()
        {
            try
            {
                if (!_lastTempFileCheck.HasTimeIntervalElapsedUtc(TEMP_FILE_CHECK_FREQUENCY))
                {
                    return;
                }

                _lastTempFileCheck = DateTime.UtcNow;

                var tempPath = Utility.TempPathRoot;
                CleanTempFiles(new DirectoryInfo(tempPath));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to cleanup temporary files");
            }
        }

        /// <summary>
        /// Cleans up temporary files recursively.
        /// </summary>
        private static void CleanTempFiles(DirectoryInfo dir)
        {
            if (!dir.Exists) return;

            // Subdirectories are cleaned before the emptiness test, so a folder emptied by
            // recursion is removed in the same pass; folders are deleted whatever their age.
            foreach (var path in dir.GetDirectories())
            {
                CleanTempFiles(path);
                if (path.IsEmpty())
                {
                    try
                    {
                        path.Delete();
                    }
                    catch(Exception e)
                    {
                        Logger.Warn(e, "Failed to remove temporary folder " + path.FullName);
                    }
                }
            }

            // Only files last written more than TEMP_FILE_MIN_AGE ago are deleted, so files in use
            // by a running download are less likely to be removed.
            foreach(var file in dir.GetFiles().Where(file => file.LastWriteTimeUtc.HasTimeIntervalElapsedUtc(TEMP_FILE_MIN_AGE)))
            {
                try
                {
                    // Clears the read-only flag first because FileInfo.Delete fails on read-only
                    // files.
                    file.IsReadOnly = false;
                    file.Delete();
                }
                catch(Exception e)
                {
                    Logger.Warn(e, "Failed to remove temporary file " + file.FullName);
                }
            }
        }

        #region Private Properties

        static int UpdateFrequency
        {
            get
            {
                var updateFrequency = Laguna.Config(c => c.Settings.Addons.General.UpdateFrequency, 0, false);
                // Values under 900 seconds, including the default 0 when unset, fall back to one
                // hour rather than being raised to 900.
                if (updateFrequency < 900)
                {
                    return (int) MIN_ADDON_UPDATE_FREQUENCY.TotalSeconds;
                }

                return updateFrequency;
            }
        }

        #endregion
    }
}
