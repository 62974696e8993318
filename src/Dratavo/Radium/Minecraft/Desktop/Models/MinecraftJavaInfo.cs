using Dratavo.Radium.Minecraft.Models;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	/// <summary>
	/// Structure containing Java debug version information in a desktop model object.
	/// </summary>
	public class MinecraftJavaInfo : IDesktopAdapterModel
	{
		#region Properties

		public string DisplayVersion { get; private set; }

		public string Path { get; private set; }

		public string Description { get; private set; }

		/// <summary>
		/// Only meaningful relative to other entries from the same detection pass; sort by it to
		/// keep detection order.
		/// </summary>
		public int SortIndex { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Constructor setting all of the properties.
		/// </summary>
		/// <param name="javaInfo">The core java info structure containing the full version string at the time the structure was generated.</param>
		/// <param name="sortIndex">The ordering value of this java information relative to all of the detected java installations.</param>
		public MinecraftJavaInfo(JavaInfo javaInfo, int sortIndex)
		{
			this.DisplayVersion = javaInfo.DisplayVersionString;
			this.Path = javaInfo.Path;
			// Description is filled from the path, not from a separate description field, so it
			// currently shows the same text as Path.
			this.Description = javaInfo.Path;
			this.SortIndex = sortIndex;
		}

		#endregion Constructors
	}
}
