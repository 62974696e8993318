/*
 * Polls the current process's module list on a repeating timer that Monitor starts, records each
 * module path once in a shared list, and hands only the newly seen paths to subscribers. It can
 * also mirror the full list to a file. A single lock guards the list, the subscriber delegate and
 * file writes, and subscriber callbacks run after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;

namespace Dratavo.Radium.Overlay.Hooking
{
	/// <summary>
	/// Provides static events and members that assist with monitoring and scanning for loaded modules into a process.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public static class ModuleWatcher
	{
		private static Action<string[]> modulesLoaded;
		/// <summary>
		/// Holds every module path seen so far, in first-seen order and without duplicates. Paths
		/// are only appended, so the entries past an earlier count are exactly the later additions.
		/// </summary>
		private static readonly List<string> loadedModules = new List<string>();
		private static readonly SmartLock moduleLock = new SmartLock("ModuleWatcher", -1);
		private static string outputFile;
		/// <summary>
		/// Monitors the current process for loaded modules automatically.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Monitor()
		{
			TaskEx.LogExceptions(TaskEx.Repeat(0, 10000, new TimerCallback(state => ModuleWatcher.ScanModules()), null), "Failed to scan loaded modules.", null);
		}
		/// <summary>
		/// Occurs when modules are loaded into the current process.
		/// </summary>
		public static event Action<string[]> ModulesLoaded
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				if (value != null)
				{
					// A late subscriber gets a snapshot of the modules already recorded. The
					// snapshot is taken under the lock, but the callback runs after the lock is
					// released.
					string[] array = null;
					using (((LockManager.Lock)ModuleWatcher.moduleLock).Enter("ModuleWatcher", 36))
					{
						if (ModuleWatcher.loadedModules.Count > 0)
						{
							array = ModuleWatcher.loadedModules.ToArray<string>();
						}
						ModuleWatcher.modulesLoaded += value;
					}
					if (array != null)
					{
						value(array);
					}
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				if (value != null)
				{
					using (((LockManager.Lock)ModuleWatcher.moduleLock).Enter("ModuleWatcher", 56))
					{
						ModuleWatcher.modulesLoaded -= value;
					}
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[HandleProcessCorruptedStateExceptions]
		private static void ScanModules()
		{
			try
			{
				using (Process currentProcess = Process.GetCurrentProcess())
				{
					ProcessModuleCollection modules = currentProcess.Modules;
					int count = modules.Count;
					// Paths are copied before the lock is taken, so enumerating the process does
					// not hold it.
					string[] array = new string[count];
					for (int i = 0; i < count; i++)
					{
						array[i] = modules[i].FileName;
					}
					using (((LockManager.Lock)ModuleWatcher.moduleLock).Enter("ModuleWatcher", 82))
					{
						// Marks where this scan's additions begin. For example, with 40 paths
						// known and 3 new ones, count3 is 43 and Skip(40) yields the 3 new paths.
						int count2 = ModuleWatcher.loadedModules.Count;
						for (int j = 0; j < count; j++)
						{
							string text = array[j];
							if (!ModuleWatcher.loadedModules.Contains(text))
							{
								ModuleWatcher.loadedModules.Add(text);
							}
						}
						int count3 = ModuleWatcher.loadedModules.Count;
						// When nothing is new, the method returns without logging, writing the
						// file or notifying subscribers.
						if (count3 <= count2)
						{
							return;
						}
						array = ModuleWatcher.loadedModules.Skip(count2).ToArray<string>();
						Logger.Info("New modules loaded.", (object)array);
						ModuleWatcher.WriteOutputFile();
					}
					// The delegate is copied to a local so a concurrent remove cannot null it
					// between the check and the call.
					Action<string[]> handler = ModuleWatcher.modulesLoaded;
					if (handler != null)
					{
						handler(array);
					}
				}
			}
			catch (Exception exception)
			{
				// Failures, including corrupted-state exceptions allowed by the attribute, are
				// logged as warnings and not rethrown.
				Logger.Warn(exception, null, (object)null);
			}
		}
		/// <summary>
		/// Gets or sets a file where a list of loaded modules will be written.
		/// </summary>
		public static string OutputFile
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return ModuleWatcher.outputFile;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				ModuleWatcher.outputFile = value;
				// Setting a path writes the current list at once. A null or empty path turns
				// writing off.
				ModuleWatcher.WriteOutputFile();
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void WriteOutputFile()
		{
			if (!string.IsNullOrEmpty(ModuleWatcher.outputFile))
			{
				using (((LockManager.Lock)ModuleWatcher.moduleLock).Enter("ModuleWatcher", 136))
				{
					// The file is rewritten in full with every recorded path each time.
					File.WriteAllLines(ModuleWatcher.outputFile, ModuleWatcher.loadedModules);
				}
			}
		}
	}
}
