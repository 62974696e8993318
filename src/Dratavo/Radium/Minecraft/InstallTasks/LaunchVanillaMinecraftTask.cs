/*
 * Launches the vanilla Minecraft launcher as an install task. It first checks the launcher and
 * reinstalls it if it is invalid. It then either kills running Minecraft processes or refuses to
 * go on, writes a vanilla profile into the launcher's profiles and starts the launcher process.
 * The run is padded to a minimum length before it returns. Token.IsActive is set on entry and
 * cleared once the launcher starts, and OnCompleted clears it again on failure or cancel and
 * publishes every outcome through MinecraftPubSub.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.FenlaLia.Localization;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Launcher;
using Dratavo.Radium.Minecraft.Launcher.Profiles;
using System;
using System.Diagnostics;
using System.Threading;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	public class LaunchVanillaMinecraftTask : BaseInstallTask
	{
		/// <summary>
		/// Lower bound, in seconds, on how long Run takes before it returns.
		/// </summary>
		private const Int32 kMinimumLaunchSeconds = 2;

		/// <summary>
		/// When true, Minecraft processes that are already running are killed before launch instead
		/// of failing the task.
		/// </summary>
		private readonly Boolean _terminateRunningProcesses;

		public LaunchVanillaMinecraftTask(IInstallTask rootTask, Boolean terminateRunningProcesses = false)
			: base(rootTask)
		{
			_terminateRunningProcesses = terminateRunningProcesses;
		}

		public override Object Run()
		{
			// Hooks the completion handler so that success, failure and cancel are each published.
			Completed += OnCompleted;
			Token.IsActive = true;

			Stopwatch stopWatch = Stopwatch.StartNew();

			// Do some checks so we're sure our environment is sane
			MinecraftLauncherManager.Instance.CheckInstall();

			if (!MinecraftLauncherManager.Instance.IsValid)
			{
				Logger.Info("Minecraft Launcher is invalid");
				// this will reinstall CMCL
				MinecraftLauncherManager.Instance.InstallLauncher();
				// The instance list is refreshed after a reinstall because the installed versions
				// may have changed.
				MinecraftInstanceManager.Instance.Refresh();
			}

			// Do some initial launcher checks
			Process launchProcess = LaunchMinecraftTask.GetLauncherProcess();

			// Without a launcher process nothing can be started, so this is a hard failure with
			// the MinecraftVanillaLaunchInfo reason.
			if (launchProcess == null)
			{
				throw new InstallTaskFailedException(new Exception(), InstallTaskErrorReason.MinecraftVanillaLaunchInfo, $"{launchProcess} not found!");
			}

			CheckCancellation();

			Logger.Info("Launching vanilla Minecraft");

			// Runs before the profile is written, so a refusal here leaves the launcher profiles
			// untouched.
			DoCheckRunningProcesses();

			CheckCancellation();

			// Insert profile into launcher_profiles for autologin
			SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_WritingLaunchProfile, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_WritingLaunchProfile);

			// The launcher must find this vanilla profile for autologin, so it is written before
			// launchProcess.Start.
			InsertProfileForLaunch();

			Thread.Sleep(100);

			// Start game
			SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame, Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_LaunchingGame);

			CheckCancellation();

			Logger.Info("About to launch vanilla minecraft with args: " + launchProcess.StartInfo.Arguments);

			// From here on cancellation is no longer checked, because the launcher process is
			// already running.
			launchProcess.Start();

			Token.IsActive = false;

			// make sure that we've taken at least this long so people don't click launch a bunch of times.
			Int64 addDelay = kMinimumLaunchSeconds * 1000 - stopWatch.ElapsedMilliseconds;
			// For example, if setup took 500 ms, addDelay is 2000 - 500 = 1500 and the thread
			// sleeps 1.5 s. If setup took 2 s or more, there is no sleep.
			if (addDelay > 0)
			{
				Thread.Sleep((Int32)addDelay);
			}

			// make sure they don't have CMD autorun issues
			if (CmdHelper.IsCmdAutorun())
			{
				// Throwing here marks the task failed even though the launcher has already been
				// started.
				throw new InstallTaskFailedException(new Exception(), InstallTaskErrorReason.MinecraftCmdHookDetected, "CMD hook detected when launching Minecraft");
			}

			return null;
		}

		private void InsertProfileForLaunch()
		{
			LauncherProfilesHelper helper = new LauncherProfilesHelper(null);
			helper.SetVanillaLauncherProfile();
		}

		private void DoCheckRunningProcesses()
		{
			if (_terminateRunningProcesses)
			{
				LauncherHelper.KillAllRunningProcesses();
			}
			else if (LauncherHelper.AreProcessesRunning())
			{
				throw new InstallTaskFailedException(new Exception(), InstallTaskErrorReason.MinecraftProcessAlreadyRunning, "One or more Minecraft processes are already running");
			}
		}

		private void OnCompleted(InstallTaskCompletedEventArgs args)
		{
			// On success only the reason is published, since Run has already cleared Token.
			if (args.Reason == InstallTaskCompletionReason.Success)
			{
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason));
			}

			if (args.Reason == InstallTaskCompletionReason.Fail)
			{
				// Falls back to a generic message when the failure carries no exception.
				string message = args.Exception != null ? args.Exception.Message : "Vanilla launch failed.";
				// A failure or cancel can arrive before Run cleared Token, so it is cleared here
				// too.
				Token.IsActive = false;
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this,
					new MinecraftInstanceTaskCompletedEventArgs(args.Reason, message, null, LaunchMinecraftTask.GetDefaultCompletedError(args), null, true));
			}

			if (args.Reason == InstallTaskCompletionReason.Cancel)
			{
				Token.IsActive = false;
				MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason));
			}
		}
	}
}
