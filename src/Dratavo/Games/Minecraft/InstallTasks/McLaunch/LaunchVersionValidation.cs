using System;
using System.Threading.Tasks;
using Dratavo.Common.Sentry;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Games.Minecraft.InstallTasks.McLaunch
{
	public static class LaunchVersionValidation
	{
		/// <summary>
		/// Runs a validation task and maps every failure to a known launch failure reason.
		/// </summary>
		public static async Task RunAsync(Func<IInstallTask> createTask, ISentryService sentryService)
		{
			IInstallTask task = null;
			try
			{
				task = createTask();
				await task.RunImmediatelyAsync();
			}
			catch (Exception) when (task?.Token.IsCancellationRequested ?? false)
			{
				// Cancelled
				throw new OperationCanceledException();
			}
			catch (InstallTaskFailedException)
			{
				// Known failure
				throw;
			}
			catch (UnauthorizedAccessException ex2)
			{
				Logger.Error(ex2, $"Failed validating Minecraft Version. {LaunchMinecraftTaskFailureReason.FileAccessDenied}", null);
				sentryService.CaptureException(ex2);
				throw new InstallTaskFailedException(ex2, LaunchMinecraftTaskFailureReason.FileAccessDenied, ex2.Message);
			}
			catch (Exception ex3)
			{
				Logger.Error(ex3, $"Failed validating Minecraft Version. {LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion}", null);
				sentryService.CaptureException(ex3);
				throw new InstallTaskFailedException(ex3, LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion, "Could not verify Minecraft version.");
			}
		}
	}
}
