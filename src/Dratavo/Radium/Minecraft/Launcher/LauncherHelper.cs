/*
 * Detects and ends Minecraft launcher processes by process name. The public methods use the
 * Windows helpers, which check two names; the Mac helpers look up one generic name and keep only a
 * process whose executable path contains the Minecraft app path.
 */
using Dratavo.Common.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dratavo.Radium.Minecraft.Launcher
{
	class LauncherHelper
	{
		public static readonly string kMinescraftLauncherProcNameLandeZo = "minecraft";
		private static readonly string kMinescraftLauncherProcNameMojang = "MinecraftLauncher";
		private static readonly string kMacMinecraftLauncherProcName = "launcher";
		private static readonly string kMacMinecraftAppPathPrefix = "Minecraft.app/Content";

		public static bool AreProcessesRunning()
		{
			return AreProcessesRunningWin();
		}

		public static void KillAllRunningProcesses()
		{
			KillMinecraftLauncherWin();
		}

		private static bool AreProcessesRunningMac()
		{
			try
			{
				return GetMacRunningMinecraftLauncherProcess() != null;
			}
			catch
			{
				return false;
			}
		}

		private static bool AreProcessesRunningWin()
		{
			var checkList = new List<string>
			{
				kMinescraftLauncherProcNameLandeZo,
				kMinescraftLauncherProcNameMojang
			};

			foreach (var procName in checkList)
			{
				// Returns on the first name with any running process, so the second name is
				// checked only when the first has none.
				if(AreProcessesRunningByName(procName))
				{
					return true;
				}
			}

			return false;
		}

		private static void KillMinecraftLauncherMac()
		{
			try
			{
				var maxAttempts = 4;
				var proc = GetMacRunningMinecraftLauncherProcess();
				// Each kill is followed by a fresh lookup, since another matching process may
				// remain; at most four kills run, and any exception ends the loop silently.
				while (proc != null && maxAttempts > 0)
				{
					proc.Kill();
					proc = GetMacRunningMinecraftLauncherProcess();
					maxAttempts--;
				}
			}
			catch
			{
			}
		}

		private static void KillMinecraftLauncherWin()
		{
			var checkList = new List<string>
			{
				kMinescraftLauncherProcNameLandeZo,
				kMinescraftLauncherProcNameMojang
			};

			foreach(var procName in checkList)
			{
				KillProcessesByName(procName);
			}
		}

		private static void KillProcessesByName(string name)
		{
			var processes = Process.GetProcessesByName(name);
			foreach(var process in processes)
			{
				// A try around each process lets the rest be killed when one has already exited or
				// refuses to be killed.
				try
				{
					process.Kill();
				}
				catch
				{

				}
			}
		}

		private static bool AreProcessesRunningByName(string name)
		{
			var processes = Process.GetProcessesByName(name);
			if (processes.Length == 0)
			{
				return false;
			}

			return true;
		}

		private static Process GetMacRunningMinecraftLauncherProcess()
		{
			var processes = Process.GetProcessesByName(kMacMinecraftLauncherProcName);
			foreach (var process in processes)
			{
				// Reading MainModule can throw for processes that cannot be accessed; such a
				// process is skipped.
				try
				{
					// The path filter separates the launcher from unrelated processes that share
					// the generic name.
					if (process.MainModule.FileName.Contains(kMacMinecraftAppPathPrefix))
					{
						return process;
					}
				}
				catch
				{
				}
			}

			return null;
		}
	}
}
