/*
 * Runs a caller-built version check task and rethrows failures as an InstallTaskFailedException
 * with a launch failure reason, or as OperationCanceledException once the task's token is
 * cancelled.
 */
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
			// Declared outside the try so the cancel filter can read its token; if createTask
			// throws, task stays null and the filter is false.
			IInstallTask task = null;
			// The cancel filter comes first, so even a known failure becomes a cancel once the
			// token is set.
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
			catch (UnauthorizedAccessException ex)
			{
				Logger.Error(ex, $"Failed validating Minecraft Version. {LaunchMinecraftTaskFailureReason.FileAccessDenied}", null);
				sentryService.CaptureException(ex);
				throw new InstallTaskFailedException(ex, LaunchMinecraftTaskFailureReason.FileAccessDenied, ex.Message);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, $"Failed validating Minecraft Version. {LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion}", null);
				sentryService.CaptureException(ex);
				throw new InstallTaskFailedException(ex, LaunchMinecraftTaskFailureReason.CannotVerifyMinecraftVersion, "Could not verify Minecraft version.");
			}
		}
	}
}
