/*
 * Checks, installs and reports on the Minecraft launcher. CheckInstall, which Initialize also
 * runs, looks for a Minecraft.app folder under the InstallRoot setting and stores the result in
 * IsValid. InstallLauncherAsync builds an install task and hooks its Completed event to
 * OnLauncherInstallCompleted. It then either queues the task on the Minecraft install task manager
 * or awaits it directly. When the task finishes, the handler rechecks the install on success and
 * publishes a launcher-install-completed event through MinecraftPubSub. Questions about folder and
 * installation validity go to the injected check and validator objects.
 */
using System;
using System.IO;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Launcher;
using Dratavo.Server.Communication.Networking;
using System.Threading.Tasks;


namespace Dratavo.Radium.Minecraft
{
    public class MinecraftLauncherService : IMinecraftLauncherService
    {
        readonly ILogger _logger;
        readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        readonly IInstallTaskManagerProvider _installTaskManagerProvider;
        ILauncherFolderValidityCheck _launcherFolderValidityCheck;
        readonly INetworkManager _networkManager;
        readonly IMCLauncherInstallationValidator _minecraftLauncherInstallationValidator;

        /// <summary>
        /// Holds the result of the latest CheckInstall and is false until a check finds the
        /// launcher folder; the public setter also lets callers overwrite it directly.
        /// </summary>
        private bool _isValid;
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        public MinecraftLauncherService(
            ILogger logger,
            IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
            IInstallTaskManagerProvider installTaskManagerProvider,
            ILauncherFolderValidityCheck launcherFolderValidityCheck,
            INetworkManager networkManager,
            IMCLauncherInstallationValidator minecraftLauncherInstallationValidator)
        {
            this._logger = logger;
            this._minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            this._installTaskManagerProvider = installTaskManagerProvider;
            this._launcherFolderValidityCheck = launcherFolderValidityCheck;
            this._networkManager = networkManager;
            this._minecraftLauncherInstallationValidator = minecraftLauncherInstallationValidator;
        }

        public void Initialize()
        {
            this.CheckInstall();
        }

        /// <summary>
        /// Errors are logged and swallowed, so a check that throws leaves IsValid at its previous
        /// value instead of resetting it.
        /// </summary>
        public void CheckInstall()
        {
            try
            {
                this._logger.Info("Validating Minecraft installation");
                this.IsValid = this.ValidateMinecraftInstall_Native();
            }
            catch (Exception ex)
            {
                this._logger.Error(ex);
            }
        }

        /// <summary>
        /// When async is true (the default), the task is only queued, so this method returns before
        /// installation runs; when false, it awaits the install itself. Either way the outcome
        /// reaches listeners through the completion event, not through this Task. Exceptions from
        /// creating or running the task are logged, not thrown. installRoot may be null and is
        /// passed straight to the factory.
        /// </summary>
        public async Task InstallLauncherAsync(bool async = true, string installRoot = null)
        {
            try
            {
                this._logger.Info("Beginning Minecraft launcher installation.");

                // The handler is attached before the task is queued or run, so even a task that
                // finishes quickly reports its completion.
                IInstallTask task = this._minecraftInstallTaskFactory.CreateMinecraftLauncherInstallTask(null, installRoot);
                //Subscribe to the completion event for the update
                task.Completed += this.OnLauncherInstallCompleted;

                if (async)
                {
                    //add the install to the queue if desired
                    this._installTaskManagerProvider.MinecraftInstallTaskManager.Enqueue(task);
                }
                else
                {
                    //install immediately if not desired
                    await task.RunImmediatelyAsync();
                }
            }
            catch (Exception ex)
            {
                //log the message
                this._logger.Error(ex, "Launcher installation failed.");
            }
        }

        public MinecraftLauncherFolderValidityResult IsValidLauncherFolder(string path)
        {
            return this._launcherFolderValidityCheck.Check(new DirectoryInfo(path));
        }

        /// <summary>
        /// When the network manager reports offline, this returns true without validating, so being
        /// offline never fails this check; otherwise the MinecraftRoot setting, which defaults to
        /// null, goes to the validator.
        /// </summary>
        public bool IsLauncherInstallationValid()
        {
            var minecraftRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MinecraftRoot, null);

            if (this._networkManager.IsOffline)
            {
                return true;
            }

            return this._minecraftLauncherInstallationValidator.Validate(minecraftRoot);
        }

        #region Private Methods

        /// <summary>
        /// Builds InstallRoot plus Minecraft.app and reports whether that directory exists; for
        /// example, an InstallRoot of /Apps gives /Apps/Minecraft.app. Any exception, such as
        /// Path.Combine throwing on a null setting, is logged and treated as not installed.
        /// </summary>
        bool ValidateMinecraftInstall_Native()
        {
            try
            {
                var settingsPath = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings?.InstallRoot);
                var currentLauncherPath = Path.Combine(settingsPath, "Minecraft.app");
                if (Directory.Exists(currentLauncherPath) == false)
                {
                    this._logger.Warn("{0} not found.".FormatWith(currentLauncherPath));
                    return false;
                }
                var dirInfo = new DirectoryInfo(currentLauncherPath);
                this._logger.Info("{0} found.".FormatWith(currentLauncherPath));
                return true;
            }
            catch (Exception ex)
            {
                this._logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Only Success and Faulted publish an event; any other completion reason falls through
        /// without notifying anyone.
        /// </summary>
        void OnLauncherInstallCompleted(InstallTaskCompletedEventArgs args)
        {
            switch (args.Reason)
            {
                case InstallTaskCompletionReason.Success:
                    // On success, the instance service is pointed at the InstanceRoot setting and
                    // the install is rechecked before the event goes out, so listeners already see
                    // the refreshed IsValid.
                    string installRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot);
                    MinecraftInstanceService.Instance.SetWatchedDirectory(installRoot);
                    this.CheckInstall();
                    MinecraftPubSub.RaiseMinecraftLauncherInstallCompleted(this, new MinecraftLauncherInstallCompletedEventArgs(args.Reason, "Installation completed successfully", MinecraftInstallCode.Success));
                    break;

                case InstallTaskCompletionReason.Faulted:
                    MinecraftInstallCompleteEventArgs installResult = args.Result as MinecraftInstallCompleteEventArgs;
                    // Message precedence is the result's own failure message if non-empty, then
                    // the exception message, then an empty string; a result of any other type
                    // counts as absent.
                    string failureMessage = installResult != null && !installResult.InstallFailureMessage.IsNullOrEmpty() ? installResult.InstallFailureMessage : (args.Exception != null ? args.Exception.Message : string.Empty);
                    // Defaults to GeneralFailure unless the result carries a specific code.
                    MinecraftInstallCode failureCode = MinecraftInstallCode.GeneralFailure;
                    if (installResult != null && installResult.MinecraftInstallCode.HasValue)
                    {
                        failureCode = installResult.MinecraftInstallCode.Value;
                    }
                    MinecraftPubSub.RaiseMinecraftLauncherInstallCompleted(this, new MinecraftLauncherInstallCompletedEventArgs(args.Reason, failureMessage, failureCode));
                    break;
            }
        }
        #endregion
    }
}
