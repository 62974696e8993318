/*
 * Launches vanilla Minecraft through the launcher process as an install task, using the options
 * captured from a LaunchModpackCommand. The run first repairs an invalid launcher install, then
 * resolves the launcher process, then handles Minecraft processes that are already running, then
 * writes the vanilla launch profile and starts the process. Cancellation is checked between these
 * steps. Each completion outcome is reported through MinecraftPubSub, and Token.IsActive marks the
 * span from the start of the run until the process is started or the task stops.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.Launcher;
using Dratavo.Games.Minecraft.Launcher.Profiles;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

using Process = System.Diagnostics.Process;

using Dratavo.FenlaLia.Localization;

namespace Dratavo.Games.Minecraft.InstallTasks
{

    public class LaunchVanillaMinecraftTask : BaseInstallTask
    {
        /// <summary>
        /// Its parameters match the last two constructor parameters, so a caller supplies only the
        /// per-launch inputs.
        /// </summary>
        public delegate LaunchVanillaMinecraftTask Factory(IInstallTask rootTask, LaunchModpackCommand launchModpackCommand);

        /// <summary>
        /// Lower bound on the whole run's duration, enforced after the process starts.
        /// </summary>
        const int kMinimumLaunchSeconds = 2;
        readonly bool _terminateRunningProcesses;
        readonly IMinecraftLauncherService _minecraftLauncherService;
        readonly IMinecraftInstanceService _minecraftInstanceService;
        readonly MinecraftLauncherVisibilityOption _launcherVisibility;
        readonly LauncherType _requestedLauncherType;
        readonly LauncherProfilesHelper.Factory _launcherProfilesHelperFactory;
        readonly bool _showGameLog;
        readonly int _resolutionHeight;
        readonly int _resolutionWidth;
        readonly string _additionalJavaArgs;

        public LaunchVanillaMinecraftTask(IMinecraftLauncherService minecraftLauncherService, IMinecraftInstanceService minecraftInstanceService, LauncherProfilesHelper.Factory launcherProfilesHelperFactory, IInstallTask rootTask, LaunchModpackCommand launchModpackCommand) : base(rootTask)
        {
            _terminateRunningProcesses = launchModpackCommand.TerminateRunningProcesses;
            _minecraftLauncherService = minecraftLauncherService;
            _minecraftInstanceService = minecraftInstanceService;
            _launcherProfilesHelperFactory = launcherProfilesHelperFactory;
            _launcherVisibility = launchModpackCommand.LauncherVisibility;
            _requestedLauncherType = launchModpackCommand.LauncherType;
            _showGameLog = launchModpackCommand.ShowGameLog;
            _resolutionHeight = launchModpackCommand.ResolutionHeight;
            _resolutionWidth = launchModpackCommand.ResolutionWidth;
            _additionalJavaArgs = launchModpackCommand.AdditionalJavaArgs;
        }
        protected override async Task<object> OnRunAsync()
        {
            Token.IsActive = true;
            Stopwatch sw = Stopwatch.StartNew();
            // The launcher is installed and the instance service refreshed before the process is
            // resolved, so the lookup below sees the repaired install.
            _minecraftLauncherService.CheckInstall();
            if(!_minecraftLauncherService.IsValid) {
                Logger.Info("Minecraft Launcher is invalid");
                await _minecraftLauncherService.InstallLauncherAsync();
                _minecraftInstanceService.Refresh();
            }

            // The requested launcher type is passed through the launcher service, and the process
            // is looked up for the type it returns.
            Process p = LaunchMinecraftTask.GetLauncherProcess(_minecraftLauncherService.GetLauncherType(_requestedLauncherType));

            if (p == null)
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.General, string.Format("{0} not found!", p));
            }

            CheckCancellation();

            Logger.Info("Launching vanilla Minecraft");
            DoCheckRunningProcesses();
            CheckCancellation();

            // The same localized text is used for both status arguments.
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_WritingLaunchProfile, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_WritingLaunchProfile);
            InsertProfileForLaunch();
            System.Threading.Thread.Sleep(100);
            SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame);
            CheckCancellation();

            Logger.Info($"About to launch vanilla minecraft with args: {p.StartInfo.Arguments}");
            p.Start();
            // Cleared here on success; OnCompletedAsync clears it on error or cancellation, since
            // those paths can leave the run before reaching this line.
            Token.IsActive = false;

            // Pads the run up to two seconds with a blocking sleep. For example, with 700 ms
            // elapsed this sleeps 2000 - 700 = 1300 ms; past 2000 ms nothing is waited.
            long remainingMilliseconds = kMinimumLaunchSeconds * 1000 - sw.ElapsedMilliseconds;
            if (remainingMilliseconds > 0)
            {
                System.Threading.Thread.Sleep((int)remainingMilliseconds);
            }
            // Checked only after the process has started, so the task can report this error while
            // the launched game keeps running.
            if (CmdHelper.IsCmdAutorun())
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.MinecraftErrorCmdHookDetected, "CMD hook detected when launching Minecraft");
            }

            return null;
        }

          protected override Task OnCompletedAsync(InstallTaskCompletedEventArgs args)
        {
            // Success and cancellation report no message; only the error case carries text and a
            // default error value.
            if (args.Reason == OperationCompletionReason.Successful)
            {
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, null, null));
            }
            if (args.Reason == OperationCompletionReason.Error )
            {
                // Falls back to a fixed text when the failure carried no exception.
                string message = args.Exception != null ? args.Exception.Message : "Vanilla launch failed.";
                Token.IsActive = false;
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, message, null, null, LaunchMinecraftTask.GetDefaultCompletedError(args)));
            }
            
            if (args.Reason == OperationCompletionReason.Cancelled)
            {
                Token.IsActive = false;
                MinecraftPubSub.RaiseMinecraftInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, null, null, null));
            }

            return Task.CompletedTask;
        }
        void InsertProfileForLaunch()
        {
            MinecraftSettings settings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, (MinecraftSettings)null);
            // Apart from the stored options and the settings read above, the helper gets null for
            // its first and last arguments, and only the vanilla profile is written.
            _launcherProfilesHelperFactory(null, settings, _launcherVisibility, _showGameLog, _resolutionHeight, _resolutionWidth, _additionalJavaArgs, null).SetVanillaLauncherProfile();
        }

        void DoCheckRunningProcesses()
        {
            // With termination requested, every running process is killed and the running-process
            // check is skipped. Otherwise any running process fails the task instead of launching
            // alongside it.
            if (_terminateRunningProcesses)
            {
                LauncherHelper.KillAllRunningProcesses();
                return;
            }
            if (LauncherHelper.AreProcessesRunning())
            {
                throw new InstallTaskFailedException(new Exception(), OperationErrorReason.MinecraftErrorGameProcessAlreadyRunning, "One or more Minecraft processes are already running");
            }
        }
    }
}
