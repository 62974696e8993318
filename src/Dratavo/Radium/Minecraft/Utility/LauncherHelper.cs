/*
 * Detects and ends running Minecraft launcher processes. On Windows it looks up processes by two
 * fixed names. Elsewhere it looks for processes named by kMacMinecraftLauncherProcName whose main
 * module path contains the app-bundle prefix. The Mac paths and each single kill swallow
 * exceptions, but the Windows process listing does not.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Dratavo.Radium.Minecraft.Utility
{
	internal class LauncherHelper
	{
		public static readonly string kMinescraftLauncherProcNameLandeZo = "minecraft";
		private static readonly string kMinescraftLauncherProcNameMojang = "MinecraftLauncher";

		private static readonly string kMacMinecraftLauncherProcName = "launcher";
		/// <summary>
		/// Matched as a substring anywhere in the executable path, not as a prefix.
		/// </summary>
		private static readonly string kMacMinecraftAppPathPrefix = "Minecraft.app/Content";

		/// <summary>
		/// The public entry points use the Win lookup on Windows and the Mac lookup elsewhere.
		/// </summary>
		public static bool AreProcessesRunning()
		{
			return IsWindows() ? AreProcessesRunningWin() : AreProcessesRunningMac();
		}

		public static void KillAllRunningProcesses()
		{
			if (IsWindows())
			{
				KillMinecraftLauncherWin();
			}
			else
			{
				KillMinecraftLauncherMac();
			}
		}

		private static bool IsWindows()
		{
			var platform = Environment.OSVersion.Platform;
			// Anything not reported as Unix or MacOSX counts as Windows, so Linux also takes the
			// Mac path.
			return platform != PlatformID.Unix && platform != PlatformID.MacOSX;
		}

		private static bool AreProcessesRunningMac()
		{
			try
			{
				// Exceptions, such as failing to read another process's main module, count as not
				// running.
				return GetMacRunningMinecraftLauncherProcess() != null;
			}
			catch
			{ }

			return false;
		}

		private static bool AreProcessesRunningWin()
		{
			// Returns on the first name that has any match.
			foreach (string proc in new[] { kMinescraftLauncherProcNameLandeZo, kMinescraftLauncherProcNameMojang })
			{
				if (AreProcessesRunningByName(proc))
				{
					return true;
				}
			}

			return false;
		}

		private static void KillMinecraftLauncherMac()
		{
			// Kills at most four matching processes. It re-queries after each kill, so a process
			// that survives Kill is found again, and any exception ends the loop silently.
			try
			{
				var killCount = 4;
				var process = GetMacRunningMinecraftLauncherProcess();
				while (process != null && killCount > 0)
				{
					process.Kill();
					process = GetMacRunningMinecraftLauncherProcess();
					killCount--;
				}
			}
			catch { }
		}

		private static void KillMinecraftLauncherWin()
		{
			foreach (string proc in new[] { kMinescraftLauncherProcNameLandeZo, kMinescraftLauncherProcNameMojang })
			{
				KillProcessesByName(proc);
			}
		}

		private static void KillProcessesByName(string name)
		{
			// Listing is outside any try, so an error here reaches the caller. Each Kill is
			// guarded, so one failure does not stop the rest.
			var procs = Process.GetProcessesByName(name);
			foreach (var proc in procs)
			{
				try
				{
					proc.Kill();
				}
				catch { }
			}
		}

		private static bool AreProcessesRunningByName(string name)
		{
			var procs = Process.GetProcessesByName(name);
			if (procs.Length == 0)
			{
				return false;
			}

			return true;
		}

		private static Process GetMacRunningMinecraftLauncherProcess()
		{
			var procs = Process.GetProcessesByName(kMacMinecraftLauncherProcName);
			foreach (var proc in procs)
			{
				// Reading MainModule can throw for processes that cannot be inspected; the
				// exception leaves this method and the Mac callers catch it.
				var path = proc.MainModule.FileName;
				// The first matching process is returned, even when several match.
				if (path.Contains(kMacMinecraftAppPathPrefix))
				{
					return proc;
				}
			}

			return null;
		}
	}
}
