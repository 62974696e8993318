/*
 * Locates, installs and starts the Minecraft launcher process. Install validity is a check that a
 * "minecraft-launcher" file exists under the configured install root. The check runs at Initialize
 * and again after a successful install task, so IsValid follows it. Starting runs GetLauncherType,
 * then GetLauncherProcess, then TryApplyUserEnvironment, then Start: an unresolvable launcher type
 * falls back to Classic, the process is built from current settings, and caller environment
 * variables are copied in where the process allows. Start failures are wrapped in
 * InstallTaskFailedException, with one retry through cmd.exe for a Win32 file-not-found error, and
 * install completion is published through MinecraftPubSub.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Settings;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Games.Minecraft.DesktopService.Models;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.Launcher;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.Launcher;
using Dratavo.Server.Communication.Networking;
using Dratavo.Common.Extensions;

namespace Dratavo.Games.Minecraft
{
	public class MinecraftLauncherService : IMinecraftLauncherService
	{
		/// <summary>
		/// Used only in IsWindowsFileNotFoundException, together with ERROR_FILE_NOT_FOUND; E_FAIL
		/// is the standard generic-failure HRESULT and 2 is the Win32 file-not-found code.
		/// </summary>
		private static int E_FAIL = -2147467259;
		private static int ERROR_FILE_NOT_FOUND = 2;

		private readonly ILogger _logger;
		private readonly IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
		private readonly IInstallTaskManagerProvider _installTaskManagerProvider;

		private ILauncherFolderValidityCheck _launcherFolderValidityCheck;
		private readonly INetworkManager _networkManager;
		private readonly IMCLauncherInstallationValidator _minecraftLauncherInstallationValidator;
		private readonly IMinecraftLauncherTypesResolver _minecraftLauncherTypesResolver;
		private readonly IMinecraftInstanceService _minecraftInstanceService;

		/// <summary>
		/// Backs IsValid; it stays false until a CheckInstall run succeeds, and it keeps its last
		/// value when CheckInstall throws.
		/// </summary>
		private bool _isValid;
		public bool IsValid
		{
			get
			{
				return _isValid;
			}
			set
			{
				_isValid = value;
			}
		}

		public MinecraftLauncherService(
			ILogger logger,
			IMinecraftInstallTaskFactory minecraftInstallTaskFactory,
			IInstallTaskManagerProvider installTaskManagerProvider,
			ILauncherFolderValidityCheck launcherFolderValidityCheck,
			INetworkManager networkManager,
			IMCLauncherInstallationValidator minecraftLauncherInstallationValidator,
			IMinecraftLauncherTypesResolver minecraftLauncherTypesResolver,
			IMinecraftInstanceService minecraftInstanceService)
		{
			_logger = logger;
			_minecraftInstallTaskFactory = minecraftInstallTaskFactory;
			_installTaskManagerProvider = installTaskManagerProvider;
			_launcherFolderValidityCheck = launcherFolderValidityCheck;
			_networkManager = networkManager;
			_minecraftLauncherInstallationValidator = minecraftLauncherInstallationValidator;
			_minecraftLauncherTypesResolver = minecraftLauncherTypesResolver;
			_minecraftInstanceService = minecraftInstanceService;
		}

		public void Initialize()
		{
			CheckInstall();
		}

		/// <summary>
		/// Refreshes IsValid from the file check. The validator catches its own errors and returns
		/// false, so the catch here only sees failures outside it, such as in logging.
		/// </summary>
		public void CheckInstall()
		{
			try
			{
				_logger.Info("Validating Minecraft installation", null);
				IsValid = ValidateMinecraftInstall_Native();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// With async true the task is queued and this returns at once, so completion arrives later
		/// through OnLauncherInstallCompleted, and the exception filter lets any error escape to
		/// the caller. With async false the task runs to completion here, and errors are logged,
		/// not thrown.
		/// </summary>
		public async Task InstallLauncherAsync(bool async = true, string installRoot = null, string operationId = null)
		{
			try
			{
				_logger.Info("Beginning Minecraft launcher installation.");
				IInstallTask task = _minecraftInstallTaskFactory.CreateMinecraftLauncherInstallTask(null, installRoot, operationId);
				// Subscribed before the task is queued or run, so the completion raised by this
				// run reaches the handler.
				task.Completed += OnLauncherInstallCompleted;

				if (async) _installTaskManagerProvider.MinecraftInstallTaskManager.Enqueue(task);
				else await task.RunImmediatelyAsync();
			}
			catch (Exception ex) when (!async)
			{
				_logger.Error(ex, "Launcher installation failed.");
			}
		}

		/// <summary>
		/// The DirectoryInfo constructor throws on a null or empty path before the check runs.
		/// </summary>
		public MinecraftLauncherFolderValidityResult IsValidLauncherFolder(string path)
		{
			return _launcherFolderValidityCheck.Check(new DirectoryInfo(path));
		}

		/// <summary>
		/// Returns true without calling the validator whenever the network manager reports online;
		/// only when offline is the folder under MinecraftRoot validated, so offline with a failing
		/// validator gives false.
		/// </summary>
		public bool IsLauncherInstallationValid()
		{
			string minecraftRootPath = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.MinecraftRoot , null);
			
			bool isLauncherValid = !_networkManager.IsOffline || _minecraftLauncherInstallationValidator.Validate(minecraftRootPath);
			
			return isLauncherValid;
		}

		public IEnumerable<LauncherType> GetLauncherTypes()
		{
			return _minecraftLauncherTypesResolver.ResolveLauncherTypes();
		}

		/// <summary>
		/// Check if the processes are running
		/// </summary>
		/// <returns></returns>
		public bool AreLauncherProcessesRunning()
		{
			return LauncherHelper.AreProcessesRunning();
		}

		/// <summary>
		/// Kill all the running launcher processes, this is usually for mac and the Microsoft store version
		/// </summary>
		/// <returns></returns>
		public void KillAllLauncherProcesses()
		{
			LauncherHelper.KillAllRunningProcesses();
		}

		/// <summary>
		/// Returns the applicable launcher type to use
		/// </summary>
		/// <returns></returns>
		public LauncherType GetLauncherType(LauncherType requestedLauncher)
		{
			// The requested type is kept only if the resolver lists it. For example,
			// MicrosoftStore requested while the resolver returns only Classic gives Classic, and
			// a resolver exception also gives Classic.
			var defaultLauncher = LauncherType.Classic;

			var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null);

			try
			{
				return GetLauncherTypes().Contains(requestedLauncher) ? requestedLauncher : defaultLauncher;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Failed to get launcher types, returning default Classic.");
				return defaultLauncher;
			}
		}

		/// <summary>
		/// Returns once Start returns and does not wait for the launcher to exit; beforeStart runs
		/// after the process is built and logged, so settings it changes do not affect this
		/// process.
		/// </summary>
		public void StartLauncher(LauncherType requestedLauncherType, IReadOnlyDictionary<string, string> environmentVariables, Action beforeStart = null)
		{
			// Select which version of the launcher to run
			LauncherType launcherType = GetLauncherType(requestedLauncherType);
			var proc = GetLauncherProcess(launcherType);

			// False only for a shell-execute process (the Microsoft Store protocol build), where
			// the variables are dropped with just a warning; a null dictionary returns true, so
			// Count is not read on null here.
			if (!TryApplyUserEnvironment(proc, environmentVariables))
			{
				_logger.Warn(
					$"Skipped {environmentVariables.Count} environment variables: the Microsoft Store launcher can't receive them");
			}

			_logger.Info($"Process start '{proc.StartInfo.FileName}' args determined: {proc.StartInfo.Arguments}");

			if (beforeStart != null)
			{
				beforeStart();
			}

			_logger.Info("Starting Process...");

			try
			{
				// Disposing proc in finally right after Start releases this object's handle and
				// does not stop the launcher.
				proc.Start();
				return;
			}
			catch (IOException ioEx)
			{
				// Catch order matters: an IOException maps to FileAccessDenied, only the filtered
				// Win32 file-not-found case gets the cmd retry, and every other exception,
				// including other Win32Exceptions, falls to the General mapping.
				throw new InstallTaskFailedException(ioEx, OperationErrorReason.FileAccessDenied, ioEx.Message);
			}
			catch (Win32Exception win32Ex) when (IsWindowsFileNotFoundException(win32Ex))
			{
				// There is a native protocol handler failure when starting the launcher - try fallback to a separate cmd window
				try
				{
					// The retry always builds the cmd-wrapped classic process, whatever launcher
					// type was chosen, and does not go through BuildLauncherProcess_Native, so the
					// Java option variables stay. Because proc is reassigned, finally disposes
					// this retry process.
					proc = BuildLauncherProcess(useCmd: true);

					TryApplyUserEnvironment(proc, environmentVariables);

					proc.Start();
					return;
				}
				catch
				{
					// Any failure of the retry is reported with the first Win32 exception and the
					// IOException reason, so the retry's own error is not surfaced.
					throw new InstallTaskFailedException(win32Ex, OperationErrorReason.IOException, win32Ex.Message);
				}
			}
			catch (Exception ex)
			{
				throw new InstallTaskFailedException(ex, OperationErrorReason.General, ex.Message);
			}
			finally
			{
				proc.Dispose();
			}
		}

		public bool IsCmdAutorunSet()
		{
			return CmdHelper.IsCmdAutorun();
		}

		#region Launcher process building

		/// <summary>
		/// Any value other than MicrosoftStore gets the native build.
		/// </summary>
		public static Process GetLauncherProcess(LauncherType launcherType)
		{
			switch (launcherType)
			{
				case LauncherType.MicrosoftStore:
					return BuildLauncherProcess_MicrosoftStore();

				case LauncherType.Classic:
				default:
					return BuildLauncherProcess_Native();
			}
		}

		/// <summary>
		/// Copies caller variables into StartInfo.Environment, overwriting keys inherited from the
		/// current process. A shell-execute start gets no custom environment here, so it returns
		/// false without touching it. For example, {"FOO":"1"} on a Classic process is applied and
		/// returns true; on a MicrosoftStore process it returns false.
		/// </summary>
		public static bool TryApplyUserEnvironment(Process proc, IReadOnlyDictionary<string, string> environmentVariables)
		{
			if (environmentVariables == null || environmentVariables.Count == 0)
			{
				return true;
			}

			if (proc.StartInfo.UseShellExecute)
			{
				return false;
			}

			foreach (var kvp in environmentVariables)
			{
				proc.StartInfo.Environment[kvp.Key] = kvp.Value;
			}

			return true;
		}

		/// <summary>
		/// Builds a launcher process using the native launcher executable
		/// </summary>
		/// <returns>New launcher process</returns>
		private static Process BuildLauncherProcess_Native()
		{
			var proc = BuildLauncherProcess();
			// The native path also strips inherited Java option variables before the process is
			// returned.
			DoRemoveJavaEnvironment(ref proc);

			return proc;
		}

		/// <summary>
		/// Builds the Minecraft launcher process.
		/// </summary>
		/// <returns>The launcher process.</returns>
		private static Process BuildLauncherProcess(bool useCmd = false)
		{
			// Retrieve our settings
			var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null);

			// Installation information
			string minecraftDir = minecraftSettings.InstallRoot;
			// The launcher is expected at InstallRoot plus "minecraft-launcher"; a null
			// InstallRoot makes Path.Combine throw.
			string minecraftLauncherFileName = Path.Combine(minecraftDir, "minecraft-launcher");
			// In cmd mode, /s makes cmd strip only the outermost pair of quotes, so the quoted exe
			// path and the quoted workDir survive. For example, InstallRoot C:\MC gives: /s /c "
			// "C:\MC\minecraft-launcher" --workDir "C:\MC" ".
			string minecraftLauncherArgument = useCmd ?
				String.Format("/s /c \" \"{0}\" --workDir \"{1}\" \"", minecraftLauncherFileName, minecraftDir) :
				String.Format("--workDir \"{0}\"", minecraftDir);

			// Start process switch
			Process proc = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = useCmd ? "cmd.exe" : minecraftLauncherFileName,
					Arguments = minecraftLauncherArgument,
					WorkingDirectory = minecraftSettings.InstallRoot,
					UseShellExecute = false,
					RedirectStandardOutput = false,
					RedirectStandardError = false,
					RedirectStandardInput = false,
					CreateNoWindow = true
				}
			};

			return proc;
		}

		/// <summary>
		/// Builds the Microsoft Store launcher process
		/// </summary>
		/// <returns>The process.</returns>
		private static Process BuildLauncherProcess_MicrosoftStore()
		{
			// Retrieve our settings
			var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null);

			// Installation information
			string minecraftDir = minecraftSettings.InstallRoot;
			// The protocol string itself becomes FileName, so the shell resolves it through its
			// registered protocol handler, and the workDir travels inside that text instead of in
			// Arguments.
			string minecraftLauncherArgument = LauncherHelper.kMicrosoftMCLauncherProtocol + ": --workDir=\"" + minecraftDir + "\"";
			string minecraftLauncherFileName = Path.Combine(minecraftDir, "minecraft-launcher");

			// Start process switch
			Process proc = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = minecraftLauncherArgument,
					WorkingDirectory = minecraftSettings.InstallRoot,
					UseShellExecute = true, // Need to use the shell exec for this protocol
					CreateNoWindow = true
				}
			};

			return proc;
		}

		/// <summary>
		/// Builds the native mac OS launcher process.
		/// </summary>
		/// <returns>The launcher process.</returns>
		private static Process BuildLauncherProcess_NativeMacOS()
		{
			// Retrieve our settings
			var minecraftSettings = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings, null);

			// Installation information
			string minecraftDir = minecraftSettings.InstallRoot;
			string minecraftLauncherFileName = Path.Combine(minecraftDir, "minecraft-launcher");
			// The macOS open command starts the app at this path, and everything after --args,
			// here the workDir, goes to the launcher, not to open.
			string minecraftLauncherArgument = "--workDir=\"" + minecraftDir + "\"";

			// Start process switch
			Process proc = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = "open",
					Arguments = "-a \"" + minecraftLauncherFileName + "\" --args " + minecraftLauncherArgument,
					WorkingDirectory = minecraftDir,
					UseShellExecute = false,
					RedirectStandardOutput = false,
					RedirectStandardError = false,
					RedirectStandardInput = false,
					CreateNoWindow = true
				}
			};

			return proc;
		}

		/// <summary>
		/// Removes the java environment path
		/// </summary>
		/// <param name="proc">A ref to our process</param>
		private static void DoRemoveJavaEnvironment(ref Process proc)
		{
			// Remove the java environment
			StringDictionary processEnvVars = proc.StartInfo.EnvironmentVariables;
			// EnvironmentVariables starts as a copy of this process's environment, so removing
			// these keys keeps the host's Java option settings from reaching the launcher; an
			// absent key is simply skipped.
			processEnvVars.Remove("_JAVA_OPTIONS");
			processEnvVars.Remove("JAVA_OPTIONS");
			processEnvVars.Remove("JAVA_TOOL_OPTIONS");
		}

		/// <summary>
		/// Checks if a Win32Exception is for file not found when spawning a process. Not all file not found cases end
		/// up being the mojang protocol handler not being registered.
		/// </summary>
		/// <param name="ex">The exception to check</param>
		/// <returns>True if the exception was due to CreateProcess not finding the file, otherwise false</returns>
		private static bool IsWindowsFileNotFoundException(Win32Exception ex)
		{
			// Both codes must match, the HRESULT in ErrorCode and the Win32 code in
			// NativeErrorCode, so other Win32 failures such as access denied go to the general
			// handler instead of the retry.
			return ex.ErrorCode == Minecraft.MinecraftLauncherService.E_FAIL && ex.NativeErrorCode == ERROR_FILE_NOT_FOUND;
		}
		#endregion


		private bool ValidateMinecraftInstall_Native()
		{
			try
			{
				// The null-conditional turns a missing MinecraftSettings into a null root;
				// Path.Combine then throws, and the catch below turns that into false.
				string minecraftLauncherExecutablePath = Path.Combine(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings?.InstallRoot , null), "minecraft-launcher");
				// Only the file's existence is checked, not its content.
				if ( !File.Exists(minecraftLauncherExecutablePath) )
				{
					_logger.Warn("{0} not found.".FormatWith(minecraftLauncherExecutablePath));
					return false;
				}

				DirectoryInfo directoryInfo = new DirectoryInfo(minecraftLauncherExecutablePath);
				_logger.Info("{0} found.".FormatWith(minecraftLauncherExecutablePath));
				return true;
			}
			catch ( Exception ex )
			{
				_logger.Error(ex);
				return false;
			}
		}

		private void OnLauncherInstallCompleted(InstallTaskCompletedEventArgs args)
		{
			// The task ID is passed with each published event so subscribers can match it to the
			// install request.
			string installTaskID = args.Task.ID.ToString();

			// Completion reasons other than Successful and Error raise no event.
			switch ( args.Reason )
			{
				// CheckInstall runs first, so IsValid is already updated when subscribers hear of
				// the completion.
				case OperationCompletionReason.Successful:
					ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstanceRoot, null);
					CheckInstall();
					MinecraftPubSub.RaiseMinecraftLauncherInstallCompleted(this, new MinecraftLauncherInstallCompletedEventArgs(args.Reason, "Installation completed successfully", MinecraftInstallCode.Success, installTaskID));
					break;

				case OperationCompletionReason.Error:
					//MinecraftInstallCompleteEventArgs - install manager returning us the code and the updated message
					MinecraftInstallCompleteEventArgs reasonArgs = args.Result as MinecraftInstallCompleteEventArgs;
					// Message priority is a non-empty InstallFailureMessage from the task result,
					// then the exception message, then empty. For example, a result with an empty
					// message and an exception "Disk full" publishes "Disk full".
					var failureReason = reasonArgs != null && !reasonArgs.InstallFailureMessage.IsNullOrEmpty() ? reasonArgs.InstallFailureMessage : (args.Exception != null ? args.Exception.Message : string.Empty);
					// Stays GeneralFailure unless the task result carries an explicit install
					// code.
					var installCode = MinecraftInstallCode.GeneralFailure;
					if ( reasonArgs != null )
					{
						if ( reasonArgs.MinecraftInstallCode.HasValue )
							installCode = reasonArgs.MinecraftInstallCode.Value;
					}
					MinecraftPubSub.RaiseMinecraftLauncherInstallCompleted(this, new MinecraftLauncherInstallCompletedEventArgs(args.Reason, failureReason, installCode, installTaskID));
					break;
			}
		}
	}
}
