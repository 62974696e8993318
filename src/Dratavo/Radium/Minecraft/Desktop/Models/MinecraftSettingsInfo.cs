/*
 * Bundles the Minecraft settings into one object whose values are set once through the constructor
 * and exposed read-only. It shares the desktop adapter model interface with the event argument
 * types that carry it.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.AddOns;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Packaged up Minecraft Settings.
	/// </summary>
	public class MinecraftSettingsInfo : IDesktopAdapterModel
	{
		public string MinecraftRoot { get; private set; }

		public int BackupsPerInstance { get; private set; }

		public FileType PreferredReleaseType { get; private set; }

		public string DefaultLauncherVisibilityOnGameClose { get; private set;}

		public int DefaultResolutionWidth { get; private set; }

		public int DefaultResolutionHeight { get; private set; }

		public bool UseDesktopResolution { get; private set; }

		public int DefaultMemory { get; private set; }

		public string JavaArgsOverride { get; private set; }

		/// <summary>
		/// The parameters come in a different order from the property declarations, so positional
		/// callers must follow this list: root, memory, desktop resolution flag, width, height,
		/// release type, backups, then Java arguments. For example, swapping the memory and width
		/// arguments would still compile, because both are int.
		/// </summary>
		public MinecraftSettingsInfo(string minecraftRoot, int defaultMemory, bool useDesktopResolution, int defaultResolutionWidth,
			int defaultResolutionHeight, FileType preferredReleaseType,
			int backupsPerInstance, string javaArgsOverride)
		{
			this.MinecraftRoot = minecraftRoot;
			this.DefaultMemory = defaultMemory;
			this.UseDesktopResolution = useDesktopResolution;
			this.DefaultResolutionWidth = defaultResolutionWidth;
			this.DefaultResolutionHeight = defaultResolutionHeight;
			this.PreferredReleaseType = preferredReleaseType;
			this.BackupsPerInstance = backupsPerInstance;
			this.JavaArgsOverride = javaArgsOverride;
		}
	}
}
