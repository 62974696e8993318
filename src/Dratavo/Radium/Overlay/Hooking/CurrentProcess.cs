using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Dratavo.Logging;

namespace Dratavo.Radium.Overlay.Hooking
{
	/// <summary>
	/// Helper class for interacting with the current process.
	/// </summary>
	public static class CurrentProcess
	{
		[DllImport("Kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		private static extern uint GetModuleFileName([In] IntPtr moduleHandle,[Out] StringBuilder fileName,[In] uint size);
		/// <summary>
		/// Gets the name of the process.
		/// </summary>
		public static string ProcessName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The Process object is disposed after each read, so every call takes a fresh
				// snapshot of the current process.
				using (Process process = Process.GetCurrentProcess())
				{
					return process.ProcessName;
				}
			}
		}
		/// <summary>
		/// Gets the main window handle.
		/// </summary>
		public static IntPtr MainWindowHandle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The handle is read from a fresh Process each time, so a window created after
				// startup is picked up on the next call.
				using (Process process = Process.GetCurrentProcess())
				{
					return process.MainWindowHandle;
				}
			}
		}
		/// <summary>
		/// Gets the file name of main module.
		/// </summary>
		/// <returns>File name of the main module.</returns>
		public static string FileName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// 260 characters is the classic Windows path limit; a longer path comes back cut
				// short.
				StringBuilder stringBuilder = new StringBuilder(260);
				// A zero module handle asks for the file name of the executable that started the
				// process.
				uint length = CurrentProcess.GetModuleFileName(IntPtr.Zero, stringBuilder, (uint)stringBuilder.Capacity);
				// When the returned length equals the buffer size, the name did not fit; the
				// truncated text is still returned after logging.
				if ((ulong)length == (ulong)((long)stringBuilder.Capacity))
				{
					Logger.Error("The module file name was truncated.", null);
				}
				return stringBuilder.ToString();
			}
		}
		/// <summary>
		/// Gets the full path to the directory containing the main module.
		/// </summary>
		public static string DirectoryName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Path.GetDirectoryName(CurrentProcess.FileName);
			}
		}
		/// <summary>
		/// Gets the base address for the current process.
		/// </summary>
		public static IntPtr BaseAddress
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// This Process instance is not disposed, unlike the other properties.
				return Process.GetCurrentProcess().MainModule.BaseAddress;
			}
		}
	}
}
