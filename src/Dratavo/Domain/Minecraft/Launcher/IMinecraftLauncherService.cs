/*
 * Minecraft launcher lifecycle: initialization, and asynchronous install to an optional root under
 * an optional operation id. It also covers validity checks on the install and on candidate
 * folders, and listing launcher types. Process control and starting a launcher take environment
 * variables and an optional beforeStart action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Domain.Minecraft.Launcher
{
	public interface IMinecraftLauncherService
	{
		bool IsValid
		{
			get;
		}
		void Initialize();
		Task InstallLauncherAsync(bool async = true, string installRoot = null, string operationId = null);
		void CheckInstall();
		MinecraftLauncherFolderValidityResult IsValidLauncherFolder(string path);
		IEnumerable<LauncherType> GetLauncherTypes();
		/// <summary>
		/// The requested launcher when it is installed, else the default one.
		/// </summary>
		LauncherType GetLauncherType(LauncherType requestedLauncherType);
		bool IsLauncherInstallationValid();
		bool AreLauncherProcessesRunning();
		void KillAllLauncherProcesses();
		void StartLauncher(LauncherType requestedLauncherType, IReadOnlyDictionary<string, string> environmentVariables, System.Action beforeStart = null);
		bool IsCmdAutorunSet();
	}
}
