using System;
using System.IO;
using Dratavo.Domain.Platform;

namespace Dratavo.TechService.Platform
{
	/// <summary>
	/// The operating system the program runs on. Mono reports macOS as Unix too; a macOS system
	/// is told apart by its /System/Library/CoreServices folder.
	/// </summary>
	public class PlatformResolver : IPlatformResolver
	{
		public bool IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;

		public bool IsMacOS() => Environment.OSVersion.Platform == PlatformID.MacOSX
			|| (Environment.OSVersion.Platform == PlatformID.Unix && Directory.Exists("/System/Library/CoreServices"));

		public bool IsLinux() => Environment.OSVersion.Platform == PlatformID.Unix && !IsMacOS();
	}
}
