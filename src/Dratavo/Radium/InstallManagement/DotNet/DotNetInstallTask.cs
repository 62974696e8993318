/*
 * Downloads the .NET Framework installer into a fresh temp folder, runs it passively without a
 * reboot, and maps its exit code to a DotNetInstallResult. DoRun drives the steps in order: it
 * attaches a one-shot Completed handler that deletes the download, fetches the file from each
 * static host in turn until one succeeds, then starts the installer and waits for it. Every
 * failure is thrown as the exception built by InstallFailed, paired with a result naming the file
 * or the exit code. DoRun itself only returns one of the two success results.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Dratavo.Radium.ClientStorage.Environment;

namespace Dratavo.Radium.InstallManagement.DotNet
{
	public class DotNetInstallTask : BaseInstallTask<DotNetInstallResult>
	{
		private const string DotNetInstallerFilename = "dotNetFx45.exe";
		private static readonly Uri DotNetInstallerRelativeUri = new Uri("/prerequisites/dotNetFx45.exe", UriKind.Relative);
		private static readonly Uri[] StaticHosts =
		{
			new Uri("https://updates.example"),
			new Uri("https://updates-backup.example"),
		};
		/// <summary>
		/// WaitForExit takes an int of milliseconds; one hour is 3,600,000, well within range.
		/// </summary>
		private static readonly int OneHour = (int)TimeSpan.FromHours(1).TotalMilliseconds;

		private const int SuccessExitCode = 0;
		/// <summary>
		/// Exit codes 0, 1641 and 3010 count as success in IsSuccessfulInstall, and 1641 and 3010
		/// also set the restart flag in IsRestartRequested.
		/// </summary>
		private const int SuccessRestartInitiatedExitCode = 1641;
		private const int SuccessRestartRequiredExitCode = 3010;
		private const int ErrorInstallUserInitiatedCancellationExitCode = 1602;
		private const int ErrorInstallFatalError = 1603;
		private const int ErrorInstallSystemRequirementsNotMet = 5100;

		public DotNetInstallTask(InstallTaskReportsStatusType? reportsStatus = null)
			: base(null, reportsStatus, new Dratavo.Logging.LogCategory("DotNetInstallTask"))
		{
		}

		public override DotNetInstallResult DoRun()
		{
			string downloadPath = Path.Combine(Utility.GetNextTempFolder(), DotNetInstallerFilename);

			// Subscribed before any step can throw, so the cleanup handler is already attached
			// whenever Completed is raised.
			Completed += OnCompleted(downloadPath);

			SetStatus("Downloading...");
			DoDownload(downloadPath);

			SetStatus("Installing .NET...");
			bool isRestartRequested = DoInstall(downloadPath);

			SetStatus("Install Complete.");
			// For example, exit code 3010 passes IsSuccessfulInstall and IsRestartRequested, so
			// SuccessRestartRequested is returned, while 0 gives Success.
			return isRestartRequested ? SuccessRestartRequested() : Success();
		}

		private InstallTaskCompletedEventHandler OnCompleted(string downloadPath)
		{
			InstallTaskCompletedEventHandler handler = null;
			// The handler is declared before it is assigned so the lambda can refer to itself, and
			// it unsubscribes first so it runs at most once.
			handler = e =>
			{
				Completed -= handler;
				DeleteTempFile(downloadPath);
			};
			return handler;
		}

		private void DoDownload(string downloadPath)
		{
			// The relative URI starts with a slash, so it replaces any path on the host and points
			// at /prerequisites under each host's root; hosts are tried in array order.
			var allHosts = StaticHosts.Select(h => new Uri(h, DotNetInstallerRelativeUri));

			// Thrown as is only if StaticHosts were empty; otherwise each failing host replaces
			// it.
			Exception lastException = new Exception("Unknown exception");
			foreach (Uri hostUri in allHosts)
			{
				try
				{
					Download(hostUri, downloadPath, reportsStatus: ReportsStatusType);
					if (!File.Exists(downloadPath))
					{
						// Thrown inside the try, so the catch below records it and the next host
						// is tried instead of aborting.
						throw InstallFailed(
							new FileNotFoundException("Installer failed to download.", DotNetInstallerFilename),
							FailedDownload(DotNetInstallerFilename));
					}

					return;
				}
				catch (Exception ex)
				{
					// Removes any partial file so the next host writes to a clean path.
					DeleteTempFile(downloadPath);
					lastException = ex;
				}
			}

			throw lastException;
		}

		private bool DoInstall(string path)
		{
			CheckCancellation();
			Logger.Info("Running .NET installer: " + path);
			// /norestart keeps the installer from rebooting by itself, since the restart need is
			// read from the exit code; /passive shows progress without prompts.
			Process process = Process.Start(new ProcessStartInfo(path, "/norestart /passive"));

			TryFocusInstaller(process);

			// Process.Start can return null when no new process is started; that is reported as an
			// execute failure.
			if (process == null)
				throw InstallFailed("Installer failed to execute.", FailedInstallExecute(DotNetInstallerFilename));

			if (!process.WaitForExit(OneHour))
				throw InstallFailed("Installer timed out.", FailedInstallTimeout(DotNetInstallerFilename));

			int exitCode = GetExitCode(process);

			// For example, 1602 is logged as a user cancellation and then thrown with an exitcode
			// entry of "1602".
			if (!IsSuccessfulInstall(exitCode))
				throw InstallFailed($"Installer exited with code {exitCode}.", FailedInstallExitCode(exitCode));
			
			Logger.Info($"Install completed successfully! {exitCode}");

			return IsRestartRequested(exitCode);
		}

		private void TryFocusInstaller(Process process) {
		}

		private bool IsSuccessfulInstall(int exitCode)
		{
			switch (exitCode)
			{
				case SuccessExitCode:
				case SuccessRestartInitiatedExitCode:
				case SuccessRestartRequiredExitCode:
					return true;

				case ErrorInstallUserInitiatedCancellationExitCode:
					Logger.Warn($"Installer exited with code {exitCode}. The user canceled installation.");
					return false;

				case ErrorInstallFatalError:
					Logger.Warn($"Installer exited with code {exitCode}. A fatal error occurred during installation.");
					return false;

				case ErrorInstallSystemRequirementsNotMet:
					Logger.Warn($"Installer exited with code {exitCode}. The user's computer does not meet system requirements.");
					return false;

				default:
					Logger.Warn($"Installer exited with code {exitCode}.");
					return false;
			}
		}

		private static bool IsRestartRequested(int exitCode)
		{
			switch (exitCode)
			{
				case SuccessRestartInitiatedExitCode:
				case SuccessRestartRequiredExitCode:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Cleanup is best effort: a failed delete is logged and swallowed, so it cannot replace
		/// the download or install outcome.
		/// </summary>
		private void DeleteTempFile(string path)
		{
			try
			{
				File.Delete(path);
			}
			catch (Exception e)
			{
				Logger.Error("Failed to delete " + path, e);
			}
		}

		/// <summary>
		/// Any exception from reading ExitCode becomes an install failure with its own result code.
		/// </summary>
		private int GetExitCode(Process process)
		{
			try
			{
				return process.ExitCode;
			}
			catch (Exception)
			{
				throw InstallFailed("Failed to get exit code.", FailedInstallGettingExitCode(DotNetInstallerFilename));
			}
		}

		/// <summary>
		/// Each failure result pairs its code with one id/value entry, keyed filename, exitcode or
		/// exception.
		/// </summary>
		private static DotNetInstallResult Success()
		{
			return new DotNetInstallResult(DotNetInstallResultCode.Success);
		}

		private static DotNetInstallResult SuccessRestartRequested()
		{
			return new DotNetInstallResult(DotNetInstallResultCode.SuccessRestartRequested);
		}

		private static DotNetInstallResult Failed(string message)
		{
			return new DotNetInstallResult(
				DotNetInstallResultCode.Failed,
				new LocalizationInfo("exception", message));
		}

		private static DotNetInstallResult FailedDownload(string filename)
		{
			return new DotNetInstallResult(
				DotNetInstallResultCode.FailedDownload,
				new LocalizationInfo("filename", filename));
		}

		private static DotNetInstallResult FailedInstallExecute(string filename)
		{
			return new DotNetInstallResult(
				DotNetInstallResultCode.FailedInstallExecute,
				new LocalizationInfo("filename", filename));
		}

		private static DotNetInstallResult FailedInstallTimeout(string filename)
		{
			return new DotNetInstallResult(
				DotNetInstallResultCode.FailedInstallTimeout,
				new LocalizationInfo("filename", filename));
		}

		private static DotNetInstallResult FailedInstallGettingExitCode(string filename)
		{
			return new DotNetInstallResult(
				DotNetInstallResultCode.FailedInstallGettingExitCode,
				new LocalizationInfo("filename", filename));
		}

		private static DotNetInstallResult FailedInstallExitCode(int exitCode)
		{
			return new DotNetInstallResult(
				DotNetInstallResultCode.FailedInstallExitCode,
				new LocalizationInfo("exitcode", exitCode.ToString()));
		}
	}
}
